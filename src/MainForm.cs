/*
 * Shows nine numbered buttons and sends a clicked button's 1-based number as text over a serial
 * port picked in the combo box. OnLoad starts speech recognition with the window handle and a
 * grammar file. WndProc routes the recognizer's message to OnRecognition. A recognized phrase
 * equal to a button's text clicks that button, so speech and mouse share the ButtonClick path.
 * Nothing is written until a port has been picked and opened.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using SAPI;

namespace Core
{
	// メインウィンドウクラス
	public class MainForm : Form
	{
		#region 初期化

		// コンストラクタ
		public MainForm()
		{
			InitializeComponent();
			// Must follow InitializeComponent, because the buttons are added to
			// m_toolContainer.ContentPanel, which is created there.
			InitializeOriginalComponent();
		}

		// 破棄
		private void Release()
		{
			if( components != null ) components.Dispose();

			// m_sapi is still null if the form is disposed before OnLoad ran.
			if( m_sapi != null ) m_sapi.Dispose();

			m_serialPort.Close();
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			// 通信ポート一覧を初期化
			{
				m_comboBox.Items.AddRange( SerialPort.GetPortNames() );
			}

			// 音声認識を開始
			{
				m_sapi = new Recognition();
				// If recognition cannot start with this grammar, the form closes instead of
				// running without speech.
				if( ! m_sapi.Init( this.Handle , "grammar.xml" ) )
				{
					this.Close();
					return;
				}
			}
			
		}
		protected override void WndProc( ref Message message )
		{

			switch( message.Msg )
			{
				// 音声認識の通知
				case Recognition.m_message:
				{
					OnRecognition();
					break;
				}
			}

			
			// Recognition messages still reach the base handler after being processed.
			base.WndProc( ref message );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_textBox = new System.Windows.Forms.TextBox();
			this.m_statusBar = new System.Windows.Forms.StatusStrip();
			this.m_statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.m_toolContainer = new System.Windows.Forms.ToolStripContainer();
			this.m_comboBox = new System.Windows.Forms.ComboBox();
			this.m_serialPort = new System.IO.Ports.SerialPort(this.components);
			this.m_label = new System.Windows.Forms.Label();
			this.m_copyRightLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.m_statusBar.SuspendLayout();
			this.m_toolContainer.BottomToolStripPanel.SuspendLayout();
			this.m_toolContainer.ContentPanel.SuspendLayout();
			this.m_toolContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_textBox
			// 
			this.m_textBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
						| System.Windows.Forms.AnchorStyles.Left )
						| System.Windows.Forms.AnchorStyles.Right ) ) );
			this.m_textBox.Location = new System.Drawing.Point( 12, 90 );
			this.m_textBox.Multiline = true;
			this.m_textBox.Name = "m_textBox";
			this.m_textBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.m_textBox.Size = new System.Drawing.Size( 320, 139 );
			this.m_textBox.TabIndex = 0;
			// 
			// m_statusBar
			// 
			this.m_statusBar.Dock = System.Windows.Forms.DockStyle.None;
			this.m_statusBar.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
	m_statusLabel,
	m_copyRightLabel} );
			this.m_statusBar.Location = new System.Drawing.Point( 0, 0 );
			this.m_statusBar.Name = "m_statusBar";
			this.m_statusBar.Size = new System.Drawing.Size( 346, 22 );
			this.m_statusBar.SizingGrip = false;
			this.m_statusBar.TabIndex = 2;
			this.m_statusBar.Text = "statusBar";
			// 
			// m_statusLabel
			// 
			this.m_statusLabel.Name = "m_statusLabel";
			this.m_statusLabel.Size = new System.Drawing.Size( 53, 17 );
			this.m_statusLabel.Text = "認識状態";
			// 
			// m_toolContainer
			// 
			// 
			// m_toolContainer.BottomToolStripPanel
			// 
			this.m_toolContainer.BottomToolStripPanel.Controls.Add( this.m_statusBar );
			// 
			// m_toolContainer.ContentPanel
			// 
			this.m_toolContainer.ContentPanel.Controls.Add( this.m_label );
			this.m_toolContainer.ContentPanel.Controls.Add( this.m_comboBox );
			this.m_toolContainer.ContentPanel.Controls.Add( this.m_textBox );
			this.m_toolContainer.ContentPanel.Size = new System.Drawing.Size( 346, 263 );
			this.m_toolContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_toolContainer.LeftToolStripPanelVisible = false;
			this.m_toolContainer.Location = new System.Drawing.Point( 0, 0 );
			this.m_toolContainer.Name = "m_toolContainer";
			this.m_toolContainer.RightToolStripPanelVisible = false;
			this.m_toolContainer.Size = new System.Drawing.Size( 346, 285 );
			this.m_toolContainer.TabIndex = 3;
			this.m_toolContainer.Text = "toolContainer";
			this.m_toolContainer.TopToolStripPanelVisible = false;
			// 
			// m_comboBox
			// 
			this.m_comboBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.m_comboBox.FormattingEnabled = true;
			this.m_comboBox.Location = new System.Drawing.Point( 258, 235 );
			this.m_comboBox.Name = "m_comboBox";
			this.m_comboBox.Size = new System.Drawing.Size( 74, 20 );
			this.m_comboBox.Sorted = true;
			this.m_comboBox.TabIndex = 1;
			this.m_comboBox.SelectedIndexChanged += new System.EventHandler( this.m_comboBox_SelectedIndexChanged );
			// 
			// m_serialPort
			// 
			this.m_serialPort.BaudRate = 115200;
			this.m_serialPort.DtrEnable = true;
			this.m_serialPort.ReadTimeout = 10;
			this.m_serialPort.WriteTimeout = 10;
			// 
			// m_label
			// 
			this.m_label.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.m_label.AutoSize = true;
			this.m_label.Location = new System.Drawing.Point( 195, 238 );
			this.m_label.Name = "m_label";
			this.m_label.Size = new System.Drawing.Size( 57, 12 );
			this.m_label.TabIndex = 2;
			this.m_label.Text = "通信ポート";
			// 
			// m_copyRightLabel
			// 
			this.m_copyRightLabel.Name = "m_copyRightLabel";
			this.m_copyRightLabel.Size = new System.Drawing.Size( 247, 17 );
			this.m_copyRightLabel.Spring = true;
			this.m_copyRightLabel.Text = "(C)2007 Talvivio ZALRINOR";
			this.m_copyRightLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 346, 285 );
			this.Controls.Add( this.m_toolContainer );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.Text = "VoiceCommander";
			this.m_statusBar.ResumeLayout( false );
			this.m_statusBar.PerformLayout();
			this.m_toolContainer.BottomToolStripPanel.ResumeLayout( false );
			this.m_toolContainer.BottomToolStripPanel.PerformLayout();
			this.m_toolContainer.ContentPanel.ResumeLayout( false );
			this.m_toolContainer.ContentPanel.PerformLayout();
			this.m_toolContainer.ResumeLayout( false );
			this.m_toolContainer.PerformLayout();
			this.ResumeLayout( false );

		}
		private void InitializeOriginalComponent()
		{
			this.SuspendLayout();

			for( int i = 0; i < m_buttonSum; ++i )
			{
				Button button = new Button();
				m_button[i] = button;
				button.AutoEllipsis = true;
				// Example: i = 5 gives j = 1 and column 2, so the button sits at (232, 37).
				int j = i / 3;
				// 3x3 の格子に左から右、上から下へ並べる
				button.Location = new System.Drawing.Point( ( i - j * 3 ) * 110 + 12, j * 25 + 12 );
				button.Name = "m_button";
				button.Size = new System.Drawing.Size( 100, 23 );
				button.TabIndex = 1;
				int count = i + 1;
				// シリアル通信に出力する 1 から始まる番号
				button.Tag = count;
				button.Text = count.ToString();
				button.UseVisualStyleBackColor = true;
				button.Click += new EventHandler( ButtonClick );
				this.m_toolContainer.ContentPanel.Controls.Add( button );
			}
			// Indices are zero based, so these are the buttons numbered 2, 5, 8, 4 and 6. Their
			// Tag is unchanged, so they still send those numbers.
			m_button[1].Text = "前へ進め";
			m_button[4].Text = "止まれ";
			m_button[7].Text = "後ろへ下がれ";
			m_button[3].Text = "左へ回れ";
			m_button[5].Text = "右へ回れ";

			this.ResumeLayout( false );
		}
		private void OnRecognition()
		{
			// 認識状態を更新する
			int flag = m_sapi.GetRecognitionEvent();
			if( flag != 0 )
			{
				// Events are fetched until GetRecognitionEvent returns 0, so one message handles
				// every event pending at that time. The status label is refreshed after each
				// event.
				do
				{
					switch( flag )
					{
						case Recognition.m_soundStart:
						case Recognition.m_soundEnd:
						case Recognition.m_falseRecognition:
						{
							break;
						}

						// 認識
						case Recognition.m_recognition:
						{
							Recognized();
							break;
						}

						default:
						{
							System.Diagnostics.Debug.Fail( "予期しないイベントが返された" );
							break;
						}
					}

					m_statusLabel.Text = m_sapi.GetState();

					// 次のイベントを取得
					flag = m_sapi.GetRecognitionEvent();
				}
				while( flag != 0 );
			}
		}
		private void Recognized()
		{
			// 認識結果を取得
			string result = m_sapi.GetResult();
			m_textBox.AppendText( result + Environment.NewLine );

			// ボタンのクリックイベントを発生させる
			foreach( Button button in m_button )
			{
				// The match is an exact string comparison, so unrenamed buttons only match their
				// digit. With no match, the result is only appended to the text box.
				if( button.Text == result )
				{
					button.PerformClick();
				}
			}
		}
		private void ButtonClick( object sender , EventArgs e )
		{
			// 通信ポートが開かれている
			if( m_serialPort.IsOpen )
			{
				// 押されたボタンに割当てられた値をシリアル通信から出力
				Button button = ( Button )sender;
				System.Diagnostics.Debug.Assert( m_serialPort.IsOpen , "ポートは開かれている" );
				// Tag holds the int set in InitializeOriginalComponent. It is written as bare
				// decimal text, so button 5 sends "5".
				int num = ( int )button.Tag;
				try
				{
					m_serialPort.Write( num.ToString() );
				}
				catch( Exception exception ) when( exception is System.IO.IOException || exception is TimeoutException )
				{
					// 開いた後で抜かれたら状態欄に知らせる
					m_statusLabel.Text = string.Format( "ポートに書込めません : {0}" , m_serialPort.PortName );
				}

				System.Diagnostics.Debug.WriteLine( string.Format( "ボタンがクリックされた : {0}" , num ) );
			}
		}
		private void m_comboBox_SelectedIndexChanged( object sender , EventArgs e )
		{
			// 通信ポートを切替える
			m_serialPort.Close();
			// The port is closed first because SerialPort rejects a PortName change while it is
			// open. If Open fails, the port stays closed and button clicks send nothing.
			string text = m_comboBox.SelectedItem.ToString();
			m_serialPort.PortName = text;
			try
			{
				m_serialPort.Open();
			}
			catch( Exception exception ) when( exception is System.IO.IOException || exception is UnauthorizedAccessException )
			{
				// 開けなければ状態欄に知らせる
				m_statusLabel.Text = string.Format( "ポートを開けません : {0}" , text );
			}
		}
		#endregion

		#region メンバ変数
		private Recognition m_sapi = null;

		// 出力ボタン
		private Button[] m_button = new Button[ m_buttonSum ];

		// ボタンの総数
		private const int m_buttonSum = 9;
		private TextBox m_textBox;
		private StatusStrip m_statusBar;
		private ToolStripStatusLabel m_statusLabel;
		private ToolStripContainer m_toolContainer;
		private SerialPort m_serialPort;
		private ComboBox m_comboBox;
		private Label m_label;
		private ToolStripStatusLabel m_copyRightLabel;
		private System.ComponentModel.IContainer components;
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// base.Dispose sits in finally so it still runs if Release throws.
				try
				{
					Release();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				base.Dispose( false );
			}
		}
	}
}
