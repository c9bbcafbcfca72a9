// 代用品：Microsoft SAPI の音声認識エンジンとマイクの代わり。
// 標準入力の一行を一発話として聞き、読込んだ文法の語句なら認識、それ以外は認識失敗とする。
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace SAPI
{
	internal class Recognizer : IDisposable
	{
		// 文法ファイルから最上位の有効な規則の語句を読込む
		public bool LoadGrammar( string path )
		{
			XmlDocument document = new XmlDocument();
			try
			{
				document.Load( path );
			}
			catch( IOException )
			{
				return false;
			}
			catch( XmlException )
			{
				return false;
			}
			if( document.DocumentElement.Name != "GRAMMAR" ) return false;

			foreach( XmlNode node in document.SelectNodes( "/GRAMMAR/RULE[@TOPLEVEL='ACTIVE']//P" ) )
			{
				m_phrases.Add( node.InnerText.Trim() );
			}
			return true;
		}

		public void SetNotifyWindowMessage( IntPtr hwnd , int message )
		{
			m_hwnd = hwnd;
			m_message = message;
		}

		public void SetInterest( int[] events )
		{
			m_interest = events;
		}

		// マイクを開き、聞取りを開始
		public void Activate()
		{
			TextReader input = Console.In;
			m_active = true;
			Thread thread = new Thread( () => Listen( input ) );
			thread.IsBackground = true;
			thread.Start();
		}

		// 次のイベントを取得、無ければ 0
		public int GetEvent( out string text )
		{
			lock( m_events )
			{
				text = null;
				if( m_events.Count == 0 ) return 0;
				KeyValuePair<int , string> e = m_events.Dequeue();
				text = e.Value;
				return e.Key;
			}
		}

		public void Dispose()
		{
			lock( m_events )
			{
				m_active = false;
			}
		}

		private void Listen( TextReader input )
		{
			string line;
			while( ( line = input.ReadLine() ) != null )
			{
				string text = line.Trim();
				lock( m_events )
				{
					if( ! m_active ) return;

					Queue( Recognition.m_soundStart , null );
					Queue( Recognition.m_soundEnd , null );
					if( m_phrases.Contains( text ) ) Queue( Recognition.m_recognition , text );
					else Queue( Recognition.m_falseRecognition , null );
					Post();
				}
			}
		}

		private void Queue( int id , string text )
		{
			if( Array.IndexOf( m_interest , id ) >= 0 ) m_events.Enqueue( new KeyValuePair<int , string>( id , text ) );
		}

		// ウィンドウにメッセージを送る (Mono には PostMessage が無いので UI スレッドで WndProc を呼ぶ)
		private void Post()
		{
			// This gets the message to the window only if the handle belongs to a control in this
			// process, and it runs the window target directly on the UI thread. SAPI instead posts
			// the notification message to the window handle it was given.
			Control control = Control.FromHandle( m_hwnd );
			if( control == null ) return;
			control.BeginInvoke( new MethodInvoker( () =>
			{
				Message message = Message.Create( m_hwnd , m_message , IntPtr.Zero , IntPtr.Zero );
				control.WindowTarget.OnMessage( ref message );
			} ) );
		}

		#region メンバ変数
		private List<string> m_phrases = new List<string>();
		private Queue<KeyValuePair<int , string>> m_events = new Queue<KeyValuePair<int , string>>();
		private int[] m_interest = new int[ 0 ];
		private IntPtr m_hwnd;
		private int m_message;
		private bool m_active = false;
		#endregion
	}
}
