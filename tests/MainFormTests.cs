/*
 * Shows MainForm as Program does, with console input replaced by a queue of utterances. Two serial
 * devices write the bytes they receive to files under /tmp, and the tests read those files back.
 * The constructor records each file's length, so Written sees only this test's bytes. The tests
 * check the button grid and port list, voice commands that are logged and click their button, and
 * the form closing without a valid grammar. They also check the status text for ports that cannot
 * be opened or written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Core;
using Xunit;

namespace Tests
{
	// MainForm を Program と同じように作って表示し、stubs/device.sh の代用装置で試す
	public class MainFormTests : IDisposable
	{
		// 発話を一行ずつ渡すマイク
		private class Microphone : TextReader
		{
			public BlockingCollection<string> m_lines = new BlockingCollection<string>();

			public override string ReadLine()
			{
				string line;
				// A timeout of -1 waits indefinitely. After CompleteAdding, an empty collection
				// returns false, so ReadLine gives null and the reading loop ends.
				return m_lines.TryTake( out line , -1 ) ? line : null;
			}
		}

		public MainFormTests()
		{
			// The form reads grammar.xml from the working directory, and the grammar test moves it
			// to a temporary folder.
			Directory.SetCurrentDirectory( AppDomain.CurrentDomain.BaseDirectory );
			// This must happen before Start, because the recognizer captures Console.In when it
			// activates.
			Console.SetIn( m_microphone );
			// Index 0 holds the length for ttyS10 and index 1 for ttyS11, matching port - 10 in
			// Written.
			m_written = new long[] { Output( 10 ).Length , Output( 11 ).Length };
		}

		public void Dispose()
		{
			if( m_form != null ) m_form.Dispose();
			m_microphone.m_lines.CompleteAdding();
			Directory.SetCurrentDirectory( AppDomain.CurrentDomain.BaseDirectory );
		}

		[Fact]
		public void Start_ShowsCommandGridAndPortList()
		{
			Start();
			Button[] buttons = All( m_form ).OfType<Button>().OrderBy( b => b.Top ).ThenBy( b => b.Left ).ToArray();
			// Nine buttons on three distinct rows and three distinct columns form a 3 by 3 grid.
			// Sorting by Top and then Left gives row-major order.
			Assert.Equal( 3 , buttons.Select( b => b.Top ).Distinct().Count() );
			Assert.Equal( 3 , buttons.Select( b => b.Left ).Distinct().Count() );
			Assert.Equal( new[] { "1" , "前へ進め" , "3" , "左へ回れ" , "止まれ" , "右へ回れ" , "7" , "後ろへ下がれ" , "9" } , buttons.Select( b => b.Text ) );

			Assert.Contains( "/dev/ttyS10" , SerialPort.GetPortNames() );
			// The two lists are compared as sorted lists, so the order in the list is ignored.
			Assert.Equal( SerialPort.GetPortNames().OrderBy( p => p ) , ComboBox().Items.Cast<string>().OrderBy( p => p ) );
		}

		[Fact]
		public void Voice_CommandIsLoggedAndClicksItsButton()
		{
			Start();
			ComboBox().SelectedItem = "/dev/ttyS10";
			m_microphone.m_lines.Add( "前へ進め" );
			// Each button writes its grid position, so 前へ進め, second in the top row, writes 2.
			Assert.True( Wait( () => Written( 10 ) == "2" ) );
			Assert.Equal( "前へ進め" + Environment.NewLine , All( m_form ).OfType<TextBox>().Single().Text );
			Assert.Equal( "認識成功" , Status() );
		}

		[Fact]
		public void Voice_OtherUtteranceIsNotLogged()
		{
			Start();
			m_microphone.m_lines.Add( "hello" );
			Assert.True( Wait( () => Status() == "認識失敗" ) );
			Assert.Equal( "" , All( m_form ).OfType<TextBox>().Single().Text );
		}

		[Theory]
		[InlineData( null )]
		[InlineData( "<html/>" )]
		public void Voice_WithoutGrammarTheWindowClosesOnLoad( string grammar )
		{
			// A fresh folder has no grammar.xml when grammar is null. For <html/> the XML loads,
			// but its root is html rather than GRAMMAR, so loading fails.
			string folder = Path.Combine( Path.GetTempPath() , Guid.NewGuid().ToString() );
			Directory.CreateDirectory( folder );
			if( grammar != null ) File.WriteAllText( Path.Combine( folder , "grammar.xml" ) , grammar );
			Directory.SetCurrentDirectory( folder );
			Start();
			Assert.True( Wait( () => m_form.IsDisposed ) );
		}

		[Fact]
		public void Serial_ClickWritesItsNumberToTheChosenPort()
		{
			Start();
			ComboBox().SelectedItem = "/dev/ttyS10";
			Button( "止まれ" ).PerformClick();
			Assert.True( Wait( () => Written( 10 ) == "5" ) );

			ComboBox().SelectedItem = "/dev/ttyS11";
			Button( "9" ).PerformClick();
			Assert.True( Wait( () => Written( 11 ) == "9" ) );
			// Switching ports must not send anything to the previously chosen port.
			Assert.Equal( "5" , Written( 10 ) );
		}

		[Fact]
		public void Serial_ClickWithoutPortWritesNothing()
		{
			Start();
			Button( "1" ).PerformClick();
			// When no bytes are expected there is nothing to wait for, so a fixed half second
			// passes before both ports are checked.
			Thread.Sleep( 500 );
			Assert.Equal( "" , Written( 10 ) + Written( 11 ) );
		}

		[Fact]
		public void Serial_PortThatCannotOpenOrWriteIsReported()
		{
			Start();
			// 一覧を作った後で抜かれたポート
			ComboBox().Items.Add( "/dev/ttyS12" );
			ComboBox().SelectedItem = "/dev/ttyS12";
			// The status is read without waiting, so the open failure must be reported during the
			// selection itself.
			Assert.Equal( "ポートを開けません : /dev/ttyS12" , Status() );

			// 開いた後で抜かれたポート
			using( Process device = Process.Start( "socat" , "-u pty,raw,echo=0,link=/dev/ttyS13 /dev/null" ) )
			{
				Assert.True( Wait( () => File.Exists( "/dev/ttyS13" ) ) );
				ComboBox().Items.Add( "/dev/ttyS13" );
				ComboBox().SelectedItem = "/dev/ttyS13";
				// Killing socat removes the far end of the pty after the form has opened it, so
				// the next write fails.
				Process.Start( "kill" , device.Id.ToString() ).WaitForExit();
				device.WaitForExit();
			}
			Button( "3" ).PerformClick();
			Assert.Equal( "ポートに書込めません : /dev/ttyS13" , Status() );

			ComboBox().SelectedItem = "/dev/ttyS10";
			Button( "3" ).PerformClick();
			// A working port chosen after a failure still receives bytes.
			Assert.True( Wait( () => Written( 10 ) == "3" ) );
		}

		private void Start()
		{
			Application.EnableVisualStyles();
			m_form = new MainForm();
			m_form.Show();
		}

		// メッセージを処理しながら条件を待つ
		private static bool Wait( Func<bool> done )
		{
			Stopwatch watch = Stopwatch.StartNew();
			// DoEvents runs pending BeginInvoke callbacks on this thread. The final check lets a
			// condition met at the 5000 ms limit still pass.
			while( ! done() && watch.ElapsedMilliseconds < 5000 )
			{
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
			return done();
		}

		private static IEnumerable<Control> All( Control parent )
		{
			// Flattens every descendant depth first, parent before its children.
			return parent.Controls.Cast<Control>().SelectMany( c => new[] { c }.Concat( All( c ) ) );
		}

		private ComboBox ComboBox()
		{
			return All( m_form ).OfType<ComboBox>().Single();
		}

		private Button Button( string text )
		{
			return All( m_form ).OfType<Button>().Single( b => b.Text == text );
		}

		private string Status()
		{
			return All( m_form ).OfType<StatusStrip>().Single().Items[0].Text;
		}

		// 代用装置に届いたもの (このテストの開始以降)
		private static string Output( int port )
		{
			return File.ReadAllText( "/tmp/ttyS" + port + ".out" );
		}

		private string Written( int port )
		{
			// Skips the bytes present before the constructor ran; port 11 uses offset
			// m_written[1].
			return Output( port ).Substring( ( int )m_written[port - 10] );
		}

		private Microphone m_microphone = new Microphone();
		private MainForm m_form;
		private long[] m_written;
	}
}
