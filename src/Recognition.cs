/*
 * Wraps a recognizer that reports speech events to a window. Init loads the grammar, sets the
 * window and message 1024, subscribes to four event ids and starts listening. Each
 * GetRecognitionEvent call takes one queued event and updates the state text, and also the result
 * text on a success. GetState and GetResult read those values.
 */
using System;

namespace SAPI
{
	// SAPI 音声認識のラッパークラス
	public class Recognition : IDisposable
	{
		// 通知するウィンドウメッセージ (WM_USER)
		public const int m_message = 1024;

		// SAPI のイベント番号
		public const int m_soundStart = 35;
		public const int m_soundEnd = 36;
		public const int m_recognition = 38;
		public const int m_falseRecognition = 43;

		// 認識器を作り、文法を読込んで認識を開始
		public bool Init( IntPtr hwnd , string grammarPath )
		{
			// Init must run before GetRecognitionEvent, which uses this field without a null
			// check.
			m_recognizer = new Recognizer();
			// If loading fails, the recognizer stays created but is never activated.
			if( ! m_recognizer.LoadGrammar( grammarPath ) )
			{
				return false;
			}
			m_recognizer.SetNotifyWindowMessage( hwnd , m_message );
			m_recognizer.SetInterest( new int[] { m_soundStart , m_soundEnd , m_recognition , m_falseRecognition } );
			m_recognizer.Activate();
			return true;
		}

		// 次のイベントを取得、無ければ 0
		public int GetRecognitionEvent()
		{
			string text;
			// Returns 0 when nothing is queued; 0 and any unlisted id leave state and result
			// unchanged.
			int id = m_recognizer.GetEvent( out text );
			switch( id )
			{
				case m_soundStart:
				{
					m_state = "音声検出";
					break;
				}
				case m_soundEnd:
				{
					m_state = "音声終了";
					break;
				}
				case m_recognition:
				{
					m_state = "認識成功";
					// The result keeps the last successful text; a false recognition does not
					// clear it.
					m_result = text;
					break;
				}
				case m_falseRecognition:
				{
					m_state = "認識失敗";
					break;
				}
			}
			return id;
		}

		public string GetState()
		{
			return m_state;
		}

		public string GetResult()
		{
			return m_result;
		}

		// 認識を停止
		public void Dispose()
		{
			if( m_recognizer != null ) m_recognizer.Dispose();
		}

		#region メンバ変数
		private Recognizer m_recognizer = null;
		private string m_state = "";
		private string m_result = "";
		#endregion
	}
}
