/*
 * Uploads a compiled project folder to a device over the connection described by
 * Communication.cnf. The folder comes from the first command-line argument or from Browse. UPLOAD,
 * or a path given at start-up, reads the configuration and starts a worker thread running
 * download. That thread opens the port and calls downloadDevice once, or once per marked device in
 * BACnetIP mode. downloadDevice checks the device against its firmware info and the project,
 * optionally saves register values, sends each project file through downloadFile with a closing
 * command, then sets the password and version and restores the registers. The worker changes
 * controls only through Invoke with the delegates built in the constructor, and showMessage may
 * close the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Resources;
using System.Diagnostics;

namespace ApplicationUploader
{
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelLog;
		private System.Windows.Forms.TextBox textBoxLog;
		private System.Windows.Forms.CheckBox checkBoxShowLogs;
		private System.Windows.Forms.Panel panelUpdate;
		private System.Windows.Forms.Button buttonComSet;
		private System.Windows.Forms.Button buttonUpdate;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.TextBox textBoxPath;
		private System.Windows.Forms.Panel panelManual;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Label labelTotal;
		private System.Windows.Forms.ProgressBar progressBarTotal;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.CheckBox checkBoxRestore;
		private System.Windows.Forms.CheckBox checkBoxHMIOnly;

//----------------------------- Variables -------------------------------------

		private string deviceName;
		/// <summary>
		/// Each delegate instance is built once in the constructor and passed to Invoke by the
		/// worker thread, so every control is changed on the thread that created it.
		/// </summary>
		private UpdateLog updateLogInvoke;
		private delegate void UpdateLog(string text);
		private UpdateLogBelt updateLogBeltInvoke;
		private delegate void UpdateLogBelt(string text);
		private SetTotalLabel setTotalLabelInvoke;
		private delegate void SetTotalLabel(string text);
		private ShowTotalProgress showTotalProgressInvoke;
		private delegate void ShowTotalProgress(int p);
		private SetLabel setLabelInvoke;
		private delegate void SetLabel(string text);
		private ShowProgress showProgressInvoke;
		private delegate void ShowProgress(int p);
		private ShowMessage showMessageInvoke;
		private delegate void ShowMessage(string text, string name, MessageBoxButtons mbb, MessageBoxIcon mbi);
		/// <summary>
		/// Worker running download; FormClosing aborts it if it is still alive, whether called by
		/// the form or directly by showMessage and Cancel.
		/// </summary>
		private System.Threading.Thread thread;
		/// <summary>
		/// Button pressed in the most recent showMessage box; written on the UI thread.
		/// </summary>
		private DialogResult dialogResult;
		/// <summary>
		/// File open in the current downloadFile call, kept as a field so the catch in
		/// downloadDevice can close it when an exception escapes in mid-transfer.
		/// </summary>
		private FileStream binFile;

		/// <summary>
		/// Disposes the designer container only when called with disposing true, then lets the base
		/// form release its handle.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        /// <summary>
        /// panelManual (path, options and buttons), panelUpdate (status, progress and Cancel) and
        /// the log box are all docked Top, so hiding a panel moves the ones below it up.
        /// progressBarTotal has Maximum 6, matching the stage values 0 to 6 that downloadDevice
        /// sends. Enter triggers UPLOAD and Escape triggers Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelLog = new System.Windows.Forms.Label();
            this.textBoxLog = new System.Windows.Forms.TextBox();
            this.checkBoxShowLogs = new System.Windows.Forms.CheckBox();
            this.panelUpdate = new System.Windows.Forms.Panel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.label = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelTotal = new System.Windows.Forms.Label();
            this.progressBarTotal = new System.Windows.Forms.ProgressBar();
            this.buttonComSet = new System.Windows.Forms.Button();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.panelManual = new System.Windows.Forms.Panel();
            this.checkBoxHMIOnly = new System.Windows.Forms.CheckBox();
            this.checkBoxRestore = new System.Windows.Forms.CheckBox();
            this.panelUpdate.SuspendLayout();
            this.panelManual.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelLog
            // 
            this.labelLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.labelLog.Location = new System.Drawing.Point(11, 6);
            this.labelLog.Name = "labelLog";
            this.labelLog.Size = new System.Drawing.Size(330, 23);
            this.labelLog.TabIndex = 6;
            this.labelLog.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // textBoxLog
            // 
            this.textBoxLog.Dock = System.Windows.Forms.DockStyle.Top;
            this.textBoxLog.Location = new System.Drawing.Point(0, 338);
            this.textBoxLog.Multiline = true;
            this.textBoxLog.Name = "textBoxLog";
            this.textBoxLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxLog.Size = new System.Drawing.Size(352, 260);
            this.textBoxLog.TabIndex = 13;
            this.textBoxLog.Visible = false;
            // 
            // checkBoxShowLogs
            // 
            this.checkBoxShowLogs.AutoSize = true;
            this.checkBoxShowLogs.Location = new System.Drawing.Point(11, 153);
            this.checkBoxShowLogs.Name = "checkBoxShowLogs";
            this.checkBoxShowLogs.Size = new System.Drawing.Size(79, 17);
            this.checkBoxShowLogs.TabIndex = 11;
            this.checkBoxShowLogs.Text = "Show Logs";
            this.checkBoxShowLogs.UseVisualStyleBackColor = true;
            this.checkBoxShowLogs.CheckedChanged += new System.EventHandler(this.checkBoxShowLogs_CheckedChanged);
            // 
            // panelUpdate
            // 
            this.panelUpdate.Controls.Add(this.progressBar);
            this.panelUpdate.Controls.Add(this.label);
            this.panelUpdate.Controls.Add(this.buttonCancel);
            this.panelUpdate.Controls.Add(this.labelTotal);
            this.panelUpdate.Controls.Add(this.progressBarTotal);
            this.panelUpdate.Controls.Add(this.labelLog);
            this.panelUpdate.Controls.Add(this.checkBoxShowLogs);
            this.panelUpdate.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelUpdate.Location = new System.Drawing.Point(0, 161);
            this.panelUpdate.Name = "panelUpdate";
            this.panelUpdate.Size = new System.Drawing.Size(352, 177);
            this.panelUpdate.TabIndex = 8;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(11, 117);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(330, 16);
            this.progressBar.Step = 1;
            this.progressBar.TabIndex = 10;
            // 
            // label
            // 
            this.label.Location = new System.Drawing.Point(11, 93);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(330, 23);
            this.label.TabIndex = 9;
            this.label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonCancel.Location = new System.Drawing.Point(245, 144);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(94, 25);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelTotal
            // 
            this.labelTotal.Location = new System.Drawing.Point(11, 29);
            this.labelTotal.Name = "labelTotal";
            this.labelTotal.Size = new System.Drawing.Size(330, 23);
            this.labelTotal.TabIndex = 8;
            this.labelTotal.Text = "Total progress:";
            this.labelTotal.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBarTotal
            // 
            this.progressBarTotal.Location = new System.Drawing.Point(11, 55);
            this.progressBarTotal.Maximum = 6;
            this.progressBarTotal.Name = "progressBarTotal";
            this.progressBarTotal.Size = new System.Drawing.Size(330, 24);
            this.progressBarTotal.Step = 1;
            this.progressBarTotal.TabIndex = 7;
            // 
            // buttonComSet
            // 
            this.buttonComSet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonComSet.Location = new System.Drawing.Point(12, 50);
            this.buttonComSet.Name = "buttonComSet";
            this.buttonComSet.Size = new System.Drawing.Size(144, 45);
            this.buttonComSet.TabIndex = 2;
            this.buttonComSet.Text = "Communication settings";
            this.buttonComSet.UseVisualStyleBackColor = true;
            this.buttonComSet.Click += new System.EventHandler(this.buttonComSet_Click);
            // 
            // buttonUpdate
            // 
            this.buttonUpdate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.buttonUpdate.Location = new System.Drawing.Point(211, 110);
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.Size = new System.Drawing.Size(103, 34);
            this.buttonUpdate.TabIndex = 5;
            this.buttonUpdate.Text = "UPLOAD";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Location = new System.Drawing.Point(267, 38);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(75, 25);
            this.buttonBrowse.TabIndex = 1;
            this.buttonBrowse.Text = "Browse";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // textBoxPath
            // 
            this.textBoxPath.Location = new System.Drawing.Point(12, 12);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.Size = new System.Drawing.Size(330, 20);
            this.textBoxPath.TabIndex = 0;
            // 
            // panelManual
            // 
            this.panelManual.Controls.Add(this.checkBoxHMIOnly);
            this.panelManual.Controls.Add(this.checkBoxRestore);
            this.panelManual.Controls.Add(this.buttonComSet);
            this.panelManual.Controls.Add(this.buttonUpdate);
            this.panelManual.Controls.Add(this.textBoxPath);
            this.panelManual.Controls.Add(this.buttonBrowse);
            this.panelManual.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelManual.Location = new System.Drawing.Point(0, 0);
            this.panelManual.Name = "panelManual";
            this.panelManual.Size = new System.Drawing.Size(352, 161);
            this.panelManual.TabIndex = 9;
            // 
            // checkBoxHMIOnly
            // 
            this.checkBoxHMIOnly.AutoSize = true;
            this.checkBoxHMIOnly.Location = new System.Drawing.Point(12, 110);
            this.checkBoxHMIOnly.Name = "checkBoxHMIOnly";
            this.checkBoxHMIOnly.Size = new System.Drawing.Size(148, 17);
            this.checkBoxHMIOnly.TabIndex = 3;
            this.checkBoxHMIOnly.Text = "Upload HMI Settings Only";
            this.checkBoxHMIOnly.UseVisualStyleBackColor = true;
            // 
            // checkBoxRestore
            // 
            this.checkBoxRestore.AutoSize = true;
            this.checkBoxRestore.Location = new System.Drawing.Point(12, 137);
            this.checkBoxRestore.Name = "checkBoxRestore";
            this.checkBoxRestore.Size = new System.Drawing.Size(171, 17);
            this.checkBoxRestore.TabIndex = 4;
            this.checkBoxRestore.Text = "Restore Variables After Upload";
            this.checkBoxRestore.UseVisualStyleBackColor = true;
            // 
            // MainForm
            // 
            this.AcceptButton = this.buttonUpdate;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(352, 604);
            this.Controls.Add(this.textBoxLog);
            this.Controls.Add(this.panelUpdate);
            this.Controls.Add(this.panelManual);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "MainForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Application Uploader";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.panelUpdate.ResumeLayout(false);
            this.panelUpdate.PerformLayout();
            this.panelManual.ResumeLayout(false);
            this.panelManual.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		public MainForm(string[] args)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Bind every UI update method to its delegate before any worker thread can start,
			// because the constructor may start the worker itself a few lines below.
			updateLogInvoke = new UpdateLog( printLog );
			updateLogBeltInvoke = new UpdateLogBelt( printLogBelt );
			setTotalLabelInvoke = new SetTotalLabel( setTotalLabel );
			showTotalProgressInvoke = new ShowTotalProgress( showTotalProgress );
			setLabelInvoke = new SetLabel( setLabel );
			showProgressInvoke = new ShowProgress( showProgress );
			showMessageInvoke = new ShowMessage( showMessage );

			// args[0] is the project folder, args[1] "1" checks HMI-only and args[2] "1" checks
			// restore. Example: {"C:\proj", "1"} gives the path "C:\proj\" with HMI-only checked
			// and restore unchecked.
			if( args != null && args.Length > 0 )
			{
				textBoxPath.Text = args[0];
				// A trailing backslash is added, matching what Browse produces.
				if( textBoxPath.Text[textBoxPath.Text.Length-1] != '\\')
					textBoxPath.Text += '\\';

				if( args.Length > 1 )
				{
					if( args[1] == "1" )
						checkBoxHMIOnly.Checked = true;
					if( args.Length > 2 && args[2] == "1" )
						checkBoxRestore.Checked = true;
				}
			}
			// With no path, both panels are shown. The extra 30 allows for the window frame, and
			// the log box starts hidden.
			if( textBoxPath.Text == "")
				Height = panelManual.Height + panelUpdate.Height + 30;
			else
			{
				// A path given on the command line hides the manual panel and starts the upload at
				// once. The thread starts before the form is shown, which is why download waits
				// for Created.
				panelManual.Visible = false;
				Height = panelUpdate.Height + 30;
				buttonUpdate_Click(null,null);
			}
		}

		/// <summary>
		/// Also called directly with null arguments from showMessage and Cancel, so it must not use
		/// sender or e. It stops the worker and closes the shared connection.
		/// </summary>
		private void MainForm_FormClosing( object sender, System.Windows.Forms.FormClosingEventArgs e )
		{
			if( thread != null && thread.IsAlive )
				thread.Abort();
			Communication.Connection.Close();
		}

		private void buttonBrowse_Click( object sender, EventArgs e )
		{
			// Starts in the current directory. The chosen path gets a trailing backslash, the same
			// form the constructor gives a command-line path.
			FolderBrowserDialog fbd = new FolderBrowserDialog();
			fbd.Description = "Please choose application files directory";
			fbd.SelectedPath = Environment.CurrentDirectory;
			if(fbd.ShowDialog( this ) == DialogResult.OK )
			{
				textBoxPath.Text = fbd.SelectedPath + '\\';
			}
			fbd.Dispose();
		}

		/// <summary>
		/// Appends rather than replaces, then selects the last character so that ScrollToCaret
		/// brings the newest text into view.
		/// </summary>
		private void printLog( string text )
		{
			textBoxLog.Text += text;
			textBoxLog.Select(textBoxLog.Text.Length-1,1);
			textBoxLog.ScrollToCaret();
		}

		/// <summary>
		/// Single-line status shown above the total progress bar.
		/// </summary>
		private void printLogBelt( string text )
		{
			labelLog.Text = text;
		}

		private void setLabel( string text )
		{
			label.Text = text;
		}

		/// <summary>
		/// p must stay within 0 to 6, the bar's Maximum, or ProgressBar throws.
		/// </summary>
		private void showTotalProgress( int p )
		{
			progressBarTotal.Value = p;
		}

		private void setTotalLabel( string text )
		{
			labelTotal.Text = text;
		}

		/// <summary>
		/// Uses the default range 0 to 100; downloadFile passes a whole percentage.
		/// </summary>
		private void showProgress( int p )
		{
			progressBar.Value = p;
		}

		/// <summary>
		/// Runs on the UI thread through Invoke, so the worker blocks until the box is dismissed.
		/// </summary>
		private void showMessage( string text, string name, MessageBoxButtons mbb, MessageBoxIcon mbi )
		{
			labelLog.Text = "";
			dialogResult = MessageBox.Show( this, text, name, mbb, mbi );

			// && binds tighter than ||. An Information box always closes the form. Any other
			// non-YesNo box closes it only when the manual panel is hidden, that is when started
			// with a path. A YesNo box closes it on any answer but Yes in that mode. So in manual
			// mode an error leaves the window open for another try.
			if(	( mbb == MessageBoxButtons.YesNo && dialogResult != DialogResult.Yes && ! panelManual.Visible ) ||
				mbi == MessageBoxIcon.Information || mbb != MessageBoxButtons.YesNo && ! panelManual.Visible )
			{
				MainForm_FormClosing(null,null);
				Dispose( true );
			}
		}

		//  0 - успешно
		//  1 - пустой файл
		//  2 - не найден файл
		//  3 - неправильный ответ на команду входа в режим изменения программы
		//  4 - неправильный ответ на команду входа в режим изменения программы с паролем
		//  5 - брак при записи данных
		private byte downloadFile( string file, byte command )
		{
			// i counts failed whole-file attempts; after three the result is 5. deviceSoftPassword
			// survives retries, so the password dialog is shown only on the first attempt.
			int i = 0;
			string deviceSoftPassword = "";
			do
			{
				// Tries file + ".bin", then file + ".hex". Example: "...\project" opens
				// project.bin, or project.hex if that fails, or returns 2 if neither opens.
				binFile = null;
				FileInfo fi;
				try
				{
					binFile = new FileStream( file + ".bin", FileMode.Open );
					fi = new FileInfo( file + ".bin" );
				}
				catch( Exception )
				{
					try
					{
						binFile = new FileStream( file + ".hex", FileMode.Open );
						fi = new FileInfo( file + ".hex" );
					}
					catch( Exception )
					{
						if( binFile != null ) binFile.Close();
						return 2;
					}
				}
				// An empty file returns 1. Callers treat 1 as fatal only for the program file; the
				// others test > 1.
				if( fi.Length == 0 )
				{
					binFile.Close();
					return 1;
				}
			
				int fileSize;
				// indata receives block replies, while outdata carries both the handshake requests
				// and their replies, so every retry rebuilds its header bytes.
				byte[] indata = new byte[Communication.Connection.MAX_BUFF_LEN];
				byte[] outdata = new byte[Communication.Connection.MAX_BUFF_LEN];
				int len, j;
				// k counts failed handshake attempts. The request is the device address, 127 and
				// the command byte. A reply that is not 3 bytes, or whose second byte is >= 128
				// with a third byte other than 0x04, counts as a failure.
				int k = 0;
				do
				{
					outdata[0] = Communication.Configuration.Current.DeviceAddr;
					outdata[1] = 127;
					outdata[2] = command;
					Communication.Connection.Send( outdata, 3 );
					len = Communication.Connection.Receive( ref outdata );
					if( len != 3 )
					{
						k++;
						continue;
					}
					if( outdata[1] >= 128 && outdata[2] != 0x04 )
					{
						k++;
						continue;
					}

					// k is raised before the password exchange, so the continue at the end of this
					// branch sends the mode command again. Example: refused, password, refused,
					// password, refused gives k = 3 and a return of 3.
					if( outdata[1] > 128 && outdata[2] == 0x04 )
					{
						k++;

						// With SoftPassProt set, the configured password is sent first with
						// command 0x0f. It is cut to 8 characters, each char is cast to a byte and
						// the rest is padded with zeros, making an 11-byte frame. A 3-byte reply
						// with second byte below 128 accepts it; up to 3 tries are made.
						if( Communication.Configuration.Current.SoftPassProt )
						{
							// попытка выйти в режим перезаписи программы защищенного устройства
							int l = 0;
							do
							{
								outdata[0] = Communication.Configuration.Current.DeviceAddr;
								outdata[1] = 127;
								outdata[2] = 0x0f;
								for( j = 0; j < Communication.Configuration.Current.SoftPassword.Length && j < 8; j++ )
									outdata[j+3] = (byte)Communication.Configuration.Current.SoftPassword[j];
								if( deviceSoftPassword == "" ) deviceSoftPassword = Communication.Configuration.Current.SoftPassword;
								for( ; j < 8; j++ )
									outdata[j+3] = 0;
								Communication.Connection.Send( outdata, 11 );
								len = Communication.Connection.Receive( ref outdata );
								if( len != 3 )
								{
									l++;
									continue;
								}
								if( outdata[1] >= 128 )
								{
									l++;
									continue;
								}
								l = 0;
							} while( l > 0 && l < 3 );
							// a device that stops answering ends here; a refused password goes on to the user
							if( l >= 3 && len != 3 )
							{
								binFile.Close();
								return 3;
							}
						}
	
						// When the last reply is still a refusal with code 0x04 or 0x03, the user
						// is asked once through SoftPass and that password is sent the same way.
						// This always runs when SoftPassProt is off, because the mode reply itself
						// matches. Three rejected sends return 4.
						if( len == 3 && outdata[1] > 128 && (outdata[2] == 0x04 || outdata[2] == 0x03 ))
						{	// запросить пароль для выхода в режим перезаписи программы
							if( i == 0 )
							{
								SoftPass softPass = new SoftPass();
								softPass.ShowDialog();
								deviceSoftPassword = softPass.GetPassword();
								softPass.Dispose();
							}
							int l = 0;
							do
							{
								outdata[0] = Communication.Configuration.Current.DeviceAddr;
								outdata[1] = 127;
								outdata[2] = 0x0f;
								for( j = 0; j < deviceSoftPassword.Length && j < 8; j++ )
									outdata[j+3] = (byte)deviceSoftPassword[j];
								for( ; j < 8; j++ )
									outdata[j+3] = 0;
								Communication.Connection.Send( outdata, 11 );
								len = Communication.Connection.Receive( ref outdata );
								if( len != 3 )
								{
									l++;
									continue;
								}
								if( outdata[1] >= 128 )
								{
									l++;
									continue;
								}
								l = 0;
							} while( l > 0 && l < 3 );
							if( l >= 3 )
							{
								binFile.Close();
								return 4;
							}
						}
						continue;
					}
					k = 0;
				} while( k > 0 && k < 3 );

				// Three failed handshakes end the call with 3.
				if( k >= 3 )
				{
					binFile.Close();
					return 3;	// таймаут
				}				

				// For devices whose name does not start with ELP09, ELP07 or ELP10, each block is
				// the address, 127, 0x01, a byte block counter that wraps after 255, then up to
				// 256 file bytes. For those three prefixes the data follows the command byte
				// directly. Example: a 600-byte file goes as 256, 256 and 88 bytes with counters
				// 0, 1 and 2. Substring(0,5) relies on downloadDevice having checked that
				// deviceName has at least 5 characters.
				fileSize = 0;
				byte blockId = 0;
				int ii = 0;
				while( fileSize < fi.Length )
				{
					outdata[0] = Communication.Configuration.Current.DeviceAddr;
					outdata[1] = 127;
					outdata[2] = 0x01;
					if( deviceName.Substring(0,5) != "ELP09" && deviceName.Substring(0,5) != "ELP07" && deviceName.Substring(0,5) != "ELP10" )
					{
						outdata[3] = blockId++;
						len = binFile.Read( outdata, 4, 256 );
						j = 4 + len;
					}
					else
					{
						len = binFile.Read( outdata, 3, 256 );
						j = 3 + len;
					}
					fileSize += len;
					ii = 0;
					// A 3-byte reply with second byte 127 accepts the block. A 255,255 reply
					// resends the same block and counts a retry. Any other reply counts a retry
					// for most devices, but sets ii to 3 at once for the ELP07, ELP09 and ELP10
					// prefixes, which abandons the attempt.
					do
					{
						Communication.Connection.Send( outdata, j );
						len = Communication.Connection.Receive( ref indata );
						if( len == 3 && indata[1] == 127 )
							ii = 0;
						else
						{
							if( len == 3 && indata[1] == 255 && indata[2] == 255 )	// программирование Flash закончено
							{
								ii++;
								continue;
							}
							else
							{	// если устройство - электросчетчик, то неправильный ответ на этой стадии не означает, что закачка не удалась
								if( deviceName.Substring(0,5) != "ELP09" && deviceName.Substring(0,5) != "ELP07" && deviceName.Substring(0,5) != "ELP10" )
									ii++;
								else
									ii = 3;
							}
						}
					} while( ii > 0 && ii < 3 );
					// After three failures the whole file is tried again from the start: reopened,
					// handshake repeated and counter reset to 0.
					if( ii >= 3 )
					{
						i++;
						break;
					}
					// Example for 600 bytes: 256*100/600 gives 42, then 85, then 100.
					Invoke( showProgressInvoke, new object[] {(int)(fileSize*100/fi.Length)} );
				}
				binFile.Close();
				// Only a complete transfer, its last block sent too, clears i and ends the outer loop.
				if( fileSize == fi.Length && ii < 3 ) i = 0;
			} while( i > 0 && i < 3 );

			if( i >= 3 )
				return 5;	// брак при записи данных
			return 0;
		}

		// при ошибке возвращает FALSE
		private bool downloadDevice()
		{
			// Every Receive overwrites outdata. The identification fields in bytes 2 to 6 are read
			// later, before the next request is sent.
			byte[] outdata = new byte[Communication.Connection.MAX_BUFF_LEN];
			int timeOutCount = 0;
			Invoke( updateLogBeltInvoke, new object[] {"Check firmware version"} );
			Invoke( updateLogInvoke, new object[] {"Check firmware version\r\n"} );
			outdata[0] = Communication.Configuration.Current.DeviceAddr;
			// Identification request with function 17. A valid reply is 18 bytes, echoes the
			// device address and has a second byte no higher than 128; up to 3 tries are made.
			outdata[1] = 17;
			do
			{
				Communication.Connection.Send( outdata, 2 );
				int count = Communication.Connection.Receive( ref outdata );
				if( count != 18 || outdata[0] != Communication.Configuration.Current.DeviceAddr || outdata[1] > 128 )
				{
					++timeOutCount;
					continue;
				}
				timeOutCount = 0;
			} while( timeOutCount > 0 && timeOutCount < 3 );
			if( timeOutCount > 0 )
			{
				Communication.Connection.Close();
				Invoke( showMessageInvoke, new object[] {"Can't connect to device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
				return false;
			}

			// The device name is taken from reply bytes 7 to 17, up to 11 characters, and ends at
			// the first 0 or 255.
			deviceName = "";
			for( int index = 0; index < 11; ++index )
			{
				if( outdata[7+index] == 0 || outdata[7+index] == 255 ) break;
				deviceName += (char)outdata[7+index];
			}

			if( deviceName.Length == 0 )
			{
				Invoke( showMessageInvoke, new object[] {"Device name is empty.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
				return false;
			}

			byte[] infData = new byte[16];
			StreamReader reader = null;
			try
			{
				// devices\<name>.inf holds "version.revision" on line one, three dash-separated
				// numbers on line two and the device type on line three. These fill infData[0..1],
				// [2..4] and [5..]. A type longer than 11 characters overruns infData and lands in
				// the catch, the same as a missing file.
				reader = new StreamReader( Application.StartupPath + "\\devices\\" + deviceName + ".inf");
				string line = reader.ReadLine();
				string[] array = line.Split('.');	// информация о версии
				infData[0] = byte.Parse(array[0]);	// Версия
				infData[1] = byte.Parse(array[1]);	// Ревизия
				line = reader.ReadLine();
				array = line.Split('-');	// информация о версии
				infData[2] = byte.Parse(array[0]);	// Year
				infData[3] = byte.Parse(array[1]);	// Month
				infData[4] = byte.Parse(array[2]);	// Day
				line = reader.ReadLine();	// Информация о типе устройства
				reader.Close();
				for( int i = 0; i < line.Length; ++i ) infData[5+i] = (byte)line[i];
				if( line.Length < 11 ) infData[5+line.Length] = 0;
			}
			catch( Exception )
			{
				if( reader != null ) reader.Close();
				// timeOutCount is reused here as a flag that the firmware info could not be read.
				timeOutCount = 1;
				Invoke( updateLogInvoke, new object[] {"Firmware file not found\r\n"} );
			}

			// Missing firmware info is fatal only when reply bytes 2 and 3 are both zero;
			// otherwise the firmware check is skipped and the upload continues.
			if( timeOutCount > 0 && outdata[2] == 0 && outdata[3] == 0 )
			{
				Invoke( showMessageInvoke, new object[] {"Can't find firmware software for device " + deviceName + ".", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
				return false;
			}
			
			if( timeOutCount == 0 )
			{
				// Compares the device type in the reply with the one in the .inf file. On a
				// mismatch, reply byte 2 is set to infData[0] + 1 so the version test below fails
				// and no firmware update runs; this method does not return here.
				for( int i = 5; i < 16; ++i )
				{
					if( outdata[i+2] == 0 || outdata[i+2] == 255 ) break;
					if( outdata[i+2] != infData[i] )
					{
						Invoke( showMessageInvoke, new object[] {"Device is different then firmware update file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						outdata[2] = (byte)(infData[0]+1);
						break;
					}
				}

				// Reply bytes 3 to 6 and infData[1..4] are packed big-endian and compared as
				// unsigned numbers. Example: device 3,0,0,0 gives 0x03000000; a file revision of 4
				// gives at least 0x04000000, so the firmware is updated. An equal or newer device
				// is left alone.
				if( outdata[2] == 0 || outdata[2] == infData[0] )
				{
					uint deviceVersion = (uint)(((uint)outdata[3] << 24) | ((uint)outdata[4] << 16) | ((uint)outdata[5] << 8) | ((uint)outdata[6]));
					uint fileVersion = (uint)(((uint)infData[1] << 24) | ((uint)infData[2] << 16) | ((uint)infData[3] << 8) | ((uint)infData[4]));
					if( deviceVersion < fileVersion )
					{
						// The port is closed before FirmwareUpdate.exe runs on devices\<name>.bin,
						// and the method waits for it to exit. Launch errors are only logged.
						Communication.Connection.Close();
						try
						{
							Invoke( updateLogBeltInvoke, new object[] {"Firmware update procedure start..."} );
							Invoke( updateLogInvoke, new object[] {"Firmware update procedure start...\r\n"} );
							Process proc = Process.Start( Application.StartupPath + "\\FirmwareUpdate.exe", "\"" + Application.StartupPath + "\\devices\\" + deviceName + ".bin\"" );
							proc.WaitForExit();
						}
						catch( System.Exception exc )
						{
							Invoke( updateLogInvoke, new object[] {exc.Message} );
						}
				
						// After 3 s, up to 5 attempts are made to reopen the port, 3 s apart; the
						// pause is taken only when another try follows. The fifth failure closes
						// the connection and returns false.
						System.Threading.Thread.Sleep( 3000 );
						int j = 0;
						do
						{
							try
							{
								Invoke( updateLogBeltInvoke, new object[] {"Try to re-open communication port..."} );
								Invoke( updateLogInvoke, new object[] {"Try to re-open communication port...\r\n"} );
								if( ! Communication.Connection.ComOpen( false ) )
								{
									Invoke( updateLogInvoke, new object[] {"Can't open communication port\r\n"} );
									j++;
									continue;
								}
								j = 0;
							}
							catch( System.Exception exc )
							{
								Invoke( updateLogInvoke, new object[] {exc.Message + "\r\n"} );
								j++;
							}
							if( j > 0 && j < 5 )
							{
								Invoke( updateLogInvoke, new object[] {"Wait 3 second for next attemption...\r\n"} );
								System.Threading.Thread.Sleep( 3000 );
							}
						} while( j > 0 && j < 5 );
						if( j > 0 )
						{
							Communication.Connection.Close();
							Invoke( showMessageInvoke, new object[] {"Can't open communication port","Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							return false;
						}
					}
				}
			}

			// Reused for the bacnetconf and version files, so the outer catch can close whichever
			// is open.
			FileStream file = null;
			try
			{
				// Total progress steps: 0 here, 1 after the program, 2 after default values, 3
				// before descriptions, 4 before the menu, 5 before BACnet and 6 at the end.
				// HMI-only jumps from 0 to 3.
				Invoke( showTotalProgressInvoke, new object[] {0} );

				/////////////////////////////////////////////////////////
				// check project device name
				string projectDeviceName = "";
				try
				{
					// The first line of project.inf must share its first 5 characters with the
					// device name. A missing file leaves an empty name and fails the check.
					// Passing this check also ensures deviceName has at least 5 characters for
					// every later Substring(0,5).
					reader = new StreamReader( textBoxPath.Text + "\\project.inf");
					string line = reader.ReadLine();
					reader.Close();
					for( int i = 0; i < line.Length; ++i ) projectDeviceName += line[i];
				}
				catch( Exception )
				{
				}
				if( deviceName.Length < 5 || projectDeviceName.Length < 5 || deviceName.Substring(0,5) != projectDeviceName.Substring(0,5) )
				{
					Invoke( showMessageInvoke, new object[] {
						"Connected device is different then project!\n\r" +
						"Connected device name: " + deviceName + "\n\r" +
						"\n\ror \"project.inf\" file is missing.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
					return false;
				}
				Invoke( updateLogBeltInvoke, new object[] {"Connected to " + deviceName} );
				Invoke( updateLogInvoke, new object[] {"Connected to " + deviceName + "\r\n"} );
				///////////////////////////////////////////////////////
				/// read current variables configuration
				byte[] buff = new byte[4096];
				int buffLen = 0;
				if( checkBoxRestore.Checked )
				{
					Invoke( setLabelInvoke, new object[] {"Reading current settings"} );
					Invoke( updateLogInvoke, new object[] {"Reading current settings\r\n"} );
					int index = 0;
					timeOutCount = 0;
					// Reads 126 registers (252 bytes) per request, starting at register 0, into
					// buff at byte offset index*2. A failed request is sent again, else the loop goes
					// on while the reply byte count is 252, so a shorter reply marks the end.
					// Example: 300 registers arrive as 126, 126 and 48, leaving buffLen = 600. buff
					// holds 4096 bytes, that is 2048 registers; anything more is reported as a read
					// failure.
					do
					{
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 3;
						outdata[2] = (byte)(index >> 8);
						outdata[3] = (byte)(index);
						outdata[4] = 0;
						outdata[5] = 126;
						Communication.Connection.Send( outdata, 6 );
						int count = Communication.Connection.Receive( ref outdata );
						// A failed read does not advance index, so the same registers are
						// requested again; the third failure in a row aborts the whole upload.
						if( count < 4 || outdata[1] >= 128 )
						{
							++timeOutCount;
							if( timeOutCount < 3 ) continue;
							Invoke( showMessageInvoke, new object[] {"Can't read variables values from device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							return false;
						}
						// Copies count - 3 bytes that follow the address, function and byte-count
						// header.
						for( int i = 0; i < count - 3; i++ )
						{
							if( index*2+i < 4096 )
								buff[index*2+i] = outdata[i+3];
							else
							{
								Invoke( showMessageInvoke, new object[] {"Can't read variables values from device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
								return false;
							}
						}
						buffLen += count - 3;
						index += 126;
						timeOutCount = 0;
					} while( timeOutCount > 0 || outdata[2] / 2 == 126 );
				}
				
				if( deviceName.Substring(0,5) != "ELP07" && deviceName.Substring(0,5) != "ELP09" && deviceName.Substring(0,5) != "ELP10" )
					Communication.Connection.SetInterval( 5 );

				// HMI-only skips the program, default values and alarms files and their closing
				// 0x04 command.
				if( ! checkBoxHMIOnly.Checked )
				{
					////////////////////////////////////////////
					/// downloading program file
					Invoke( setLabelInvoke, new object[] {"Program uploading..."} );
					Invoke( updateLogInvoke, new object[] {"Program uploading...\r\n"} );
					// The program file uses command 0. Any nonzero result aborts, including 1
					// (empty file), which shows no message.
					timeOutCount = downloadFile( textBoxPath.Text + "\\project", 0 );
					switch( timeOutCount )
					{
						case 2:
							Invoke( showMessageInvoke, new object[] {"Can't find compiled program!\nPlease compile project first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 3:
							Invoke( showMessageInvoke, new object[] {"Can't set software upload mode on device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 4:
							Invoke( showMessageInvoke, new object[] {"Can't set software upload mode on device!\nProbably password is incorrect.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 5:
							Invoke( showMessageInvoke, new object[] {"Program upload error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
					}
					if( timeOutCount > 0 )
						return false;

					/////////////////////////////////////////////////
					//Downloading default values file
					Invoke( showTotalProgressInvoke, new object[] {1} );
					Invoke( showProgressInvoke, new object[] {0} );
					Invoke( setLabelInvoke, new object[] {"Default values uploading..."} );
					Invoke( updateLogInvoke, new object[] {"Default values uploading...\r\n"} );
					// Default values use command 2. Through the > 1 test an empty file is accepted
					// and the upload goes on.
					timeOutCount = downloadFile( textBoxPath.Text + "\\regsdefvals", 2 );
					switch( timeOutCount )
					{
						case 2:
							Invoke( showMessageInvoke, new object[] {"Can't find default values file!\nPlease compile project first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 3:
						case 4:
							Invoke( showMessageInvoke, new object[] {"Can't set default values upload mode on device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 5:
							Invoke( showMessageInvoke, new object[] {"Default values upload error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
					}
					if( timeOutCount > 1 )
						return false;

					///////////////////////////////////////////////
					// downloading alarms file
					Invoke( showTotalProgressInvoke, new object[] {2} );
					Invoke( showProgressInvoke, new object[] {0} );
					Invoke( setLabelInvoke, new object[] {"Alarms uploading..."} );
					Invoke( updateLogInvoke, new object[] {"Alarms uploading...\r\n"} );
					timeOutCount = downloadFile( textBoxPath.Text + "\\alarms", 3 );
					switch( timeOutCount )
					{
						case 2:
							Invoke( showMessageInvoke, new object[] {"Can't find alarm file!\nPlease compile project first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 3:
						case 4:
							Invoke( showMessageInvoke, new object[] {"Can't set alarms upload mode on device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 5:
							Invoke( showMessageInvoke, new object[] {"Alarms upload error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
					}
					if( timeOutCount > 1 )
						return false;

					// Closing command 0x04. timeOutCount starts at whatever the alarms download
					// returned, so after an empty alarms file (1) the second failed send reaches 3
					// and ends the loop.
					do
					{
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 127;
						outdata[2] = 0x04;
						Communication.Connection.Send( outdata, 3 );

						int count = Communication.Connection.Receive( ref outdata );
						if( count != 3 || outdata[1] >= 128 )
						{
							++timeOutCount;
							continue;
						}
						timeOutCount = 0;
					} while( timeOutCount > 0 && timeOutCount < 3 );
					if( timeOutCount >= 3 )
					{
						Invoke( showMessageInvoke, new object[] {"Can't finish program uploading!\nPlease try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						return false;
					}
				}


				//////////////////////////////////////////
				//Downloading register descriptions file
				Invoke( showTotalProgressInvoke, new object[] {3} );
				Invoke( showProgressInvoke, new object[] {0} );
				Invoke( setLabelInvoke, new object[] {"Variables description uploading..."} );
				Invoke( updateLogInvoke, new object[] {"Variables description uploading...\r\n"} );
				// Descriptions use command 5. An empty file (result 1) skips the closing 0x06
				// command below.
				timeOutCount = downloadFile( textBoxPath.Text + "\\regsdescr", 5 );
				switch( timeOutCount )
				{
					case 2:
						Invoke( showMessageInvoke, new object[] {"Can't find variables desription file!\nPlease compile project first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
					case 3:
						Invoke( showMessageInvoke, new object[] {"Can't set variables descriptions upload mode on device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
					case 4:
						Invoke( showMessageInvoke, new object[] {"Can't set variables descriptions upload mode on device!\nProbably password is incorrect.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
					case 5:
						Invoke( showMessageInvoke, new object[] {"Variables descriptions upload error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
				}
				if( timeOutCount > 1 )
					return false;

				if( timeOutCount == 0 )
				{
					do
					{
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 127;
						outdata[2] = 0x06;
						Communication.Connection.Send( outdata, 3 );

						int count = Communication.Connection.Receive( ref outdata );
						if( count != 3 || outdata[1] >= 128 )
						{
							++timeOutCount;
							continue;
						}
						timeOutCount = 0;
					} while( timeOutCount > 0 && timeOutCount < 3 );
					if( timeOutCount >= 3 )
					{
						Invoke( showMessageInvoke, new object[] {"Can't finish variables descriptions uploading!\nPlease try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						return false;
					}
				}				
				////////////////////////////////////////////////
				// downloading HMI controls data file
				Invoke( showTotalProgressInvoke, new object[] {4} );
				Invoke( showProgressInvoke, new object[] {0} );
				Invoke( setLabelInvoke, new object[] {"HMI menu uploading"} );
				Invoke( updateLogInvoke, new object[] {"HMI menu uploading...\r\n"} );
				// The HMI menu uses command 7; its closing command 0x08 is sent only after a full
				// transfer.
				timeOutCount = downloadFile( textBoxPath.Text + "\\menuctrl", 7 );
				switch( timeOutCount )
				{
					case 2:
						Invoke( showMessageInvoke, new object[] {"Can't find menu file!\nPlease compile project first.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
					case 3:
					case 4:
						Invoke( showMessageInvoke, new object[] {"Can't set menu upload mode on device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
					case 5:
						Invoke( showMessageInvoke, new object[] {"Menu upload error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						break;
				}
				if( timeOutCount > 1 )
					return false;

				if( timeOutCount == 0 )
				{
					do
					{
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 127;
						outdata[2] = 0x08;
						Communication.Connection.Send( outdata, 3 );

						int count = Communication.Connection.Receive( ref outdata );
						if( count != 3 || outdata[1] >= 128 )
						{
							++timeOutCount;
							continue;
						}
						timeOutCount = 0;
					} while( timeOutCount > 0 && timeOutCount < 3 );
					if( timeOutCount >= 3 )
					{
						Invoke( showMessageInvoke, new object[] {"Can't finish HMI menu uploading!\nPlease try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						return false;
					}
				}				
				////////////////////////////////////////////////
				// downloading Bacnet objects file
				Invoke( showTotalProgressInvoke, new object[] {5} );
				// The BACnet file is optional. Opening .bin, then .hex, only finds it and measures
				// it; the stream is closed at once. A missing or empty file skips command 9 and
				// its closing 0x0a without a message.
				FileInfo fi = null;
				try
				{
					file = new FileStream( textBoxPath.Text + "\\bacnetconf.bin", FileMode.Open );
					fi = new FileInfo( textBoxPath.Text + "\\bacnetconf.bin" );
				}
				catch( Exception )
				{
					try
					{
						file = new FileStream( textBoxPath.Text + "\\bacnetconf.hex", FileMode.Open );
						fi = new FileInfo( textBoxPath.Text + "\\bacnetconf.hex" );
					}
					catch( Exception )
					{
					}
				}
				if( file != null ) file.Close();

				if( fi != null && fi.Length > 0 )
				{
					Invoke( showProgressInvoke, new object[] {0} );
					Invoke( setLabelInvoke, new object[] {"BACnet objects uploading..."} );
					Invoke( updateLogInvoke, new object[] {"BACnet objects uploading...\r\n"} );
					timeOutCount = downloadFile( textBoxPath.Text + "\\bacnetconf", 9 );
					switch( timeOutCount )
					{
						case 3:
						case 4:
							Invoke( showMessageInvoke, new object[] {"Can't set BACnet objects upload mode on device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						case 5:
							Invoke( showMessageInvoke, new object[] {"BACnet objects upload error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
					}
					if( timeOutCount > 1 )
						return false;
			
					do
					{
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 127;
						outdata[2] = 0x0a;
						Communication.Connection.Send( outdata, 3 );
						
						int count = Communication.Connection.Receive( ref outdata );
						if( count != 3 || outdata[1] >= 128 )
						{
							++timeOutCount;
							continue;
						}
						timeOutCount = 0;
					} while( timeOutCount > 0 && timeOutCount < 3 );
					if( timeOutCount >= 3 )
					{
						Invoke( showMessageInvoke, new object[] {"Can't finish uploading!\nPlease try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						return false;
					}
				}
				Invoke( showTotalProgressInvoke, new object[] {6} );			

				// The configured password goes out with command 0x0e, padded to 8 bytes the same
				// way as in downloadFile.
				if( Communication.Configuration.Current.SoftPassProt )
				{
					do
					{
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 127;
						outdata[2] = 0x0e;
						int i;
						for( i = 0; i < Communication.Configuration.Current.SoftPassword.Length && i < 8; i++ )
							outdata[i+3] = (byte)Communication.Configuration.Current.SoftPassword[i];
						for( ; i < 8; i++ )
							outdata[i+3] = 0;
						Communication.Connection.Send( outdata, 11 );
						int count = Communication.Connection.Receive( ref outdata );
						if( count != 3 || outdata[1] >= 128 )
						{
							++timeOutCount;
							continue;
						}
						timeOutCount = 0;
					} while( timeOutCount > 0 && timeOutCount < 3 );
					if( timeOutCount >= 3 )
					{
						if( file != null ) file.Close();
						Invoke( showMessageInvoke, new object[] {"Password set error!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
						return false;
					}			
				}
				// set version info
				Invoke( setLabelInvoke, new object[] {"Set PLC application version..."} );
				Invoke( updateLogInvoke, new object[] {"Set PLC application version...\r\n"} );
				try
				{
					// The first 16 bytes of version.bin or version.hex are sent with function 125;
					// a short file leaves the remaining bytes zero. With neither file, 16 zeros
					// are sent. A valid reply is 2 bytes echoing 125.
					file = new FileStream( textBoxPath.Text + "\\version.bin", FileMode.Open );
				}
				catch( Exception )
				{
					try
					{
						file = new FileStream( textBoxPath.Text + "\\version.hex", FileMode.Open );
					}
					catch( Exception )
					{
						if( file != null ) file.Close();
						file = null;
					}
				}
				byte[] fileArray = new byte[16];
				if( file != null )
				{
					file.Read( fileArray, 0, 16 );
					file.Close();
				}
				else
				{
					for( int i = 0; i < 16; ++i )
						fileArray[i] = 0;
				}

				do
				{
					outdata[0] = Communication.Configuration.Current.DeviceAddr;
					outdata[1] = 125;
					for( int i = 0; i < 16; ++i ) outdata[i+2] = fileArray[i];
					Communication.Connection.Send( outdata, 18 );
					int count = Communication.Connection.Receive( ref outdata );
					if( count != 2 || outdata[1] != 125 )
					{
						++timeOutCount;
						continue;
					}
					timeOutCount = 0;
				} while( timeOutCount > 0 && timeOutCount < 3 );
				if( timeOutCount >= 3 )
				{
					Invoke( showMessageInvoke, new object[] {"Can't set software version info!\nPlease try again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
					return false;
				}

				if( checkBoxRestore.Checked )
				{
					// A 10-second countdown gives the device time to restart before the saved
					// registers are written back.
					for( int i = 10; i > 0; i-- )
					{
						Invoke( setLabelInvoke, new object[] {"Wait for device restart... " + i.ToString() + "s"} );
						System.Threading.Thread.Sleep( 1000 );
					}
					Invoke( setLabelInvoke, new object[] {"Restore variables to device"} );

					int index = 0;
					int j = 0;
					timeOutCount = 0;
					// Writes with function 16: start register, register count size/2, byte count
					// size, then the data, in chunks of 248 bytes (124 registers). Example:
					// buffLen 600 is sent as 248, 248 and 104 bytes at registers 0, 124 and 248. A
					// failure waits 200 ms and retries. The third failure shows a message and
					// stops the restore, but the method still returns true.
					while( j < buffLen )
					{
						int size = 248;	// на свякий случай
						if( buffLen - j < size )
							size = buffLen - j;
						outdata[0] = Communication.Configuration.Current.DeviceAddr;
						outdata[1] = 16;
						outdata[2] = (byte)(index >> 8);
						outdata[3] = (byte)index;
						outdata[4] = 0;
						outdata[5] = (byte)(size/2);
						outdata[6] = (byte)(size);
						for( int i = 0; i < size; i++ )
							outdata[i+7] = buff[index*2+i];
						Communication.Connection.Send( outdata, size + 7 );
						int count = Communication.Connection.Receive( ref outdata );
						if( count < 6 || outdata[1] >= 128 )
						{
							++timeOutCount;
							if( timeOutCount < 3 )
							{
								Thread.Sleep(200);
								continue;
							}
							Invoke( showMessageInvoke, new object[] {"Can't restore variables values to device!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
							break;
						}
						timeOutCount = 0;
						j += 248;
						index += 124;
					}
				}

				Invoke( setLabelInvoke, new object[] {""} );
			}
			catch( Exception )
			{
				if( file != null ) file.Close();
				if( binFile != null ) binFile.Close();
				return false;
			}
			return true;
		}

		private void download()
		{
			// Spins until the form handle exists, because Invoke needs one and the thread may have
			// been started from the constructor.
			do
			{
			} while( ! Created );

			try
			{
				Invoke( updateLogBeltInvoke, new object[] {"Try to open communication port..."} );
				Invoke( updateLogInvoke, new object[] {"Try to open communication port...\r\n"} );
				if( ! Communication.Connection.ComOpen( false ) )
					throw new System.Exception( "Can't open communication port" );
			}
			catch( System.Exception exc )
			{
				Communication.Connection.Close();
				Invoke( showMessageInvoke, new object[] {exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error} );
				return;
			}
			Invoke( updateLogInvoke, new object[] {"Communication port opened\r\n"} );
			
			bool ret = true;
			// In BACnetIP mode, each marked device gets its address set and a full downloadDevice
			// pass. One failure does not stop the others but suppresses the final success message.
			if( Communication.Configuration.Current.ComMode == Communication.ComModeType.BACnetIP )
			{
				foreach( Communication.DeviceCom d in Communication.Configuration.Current.Devices )
				{
					if( d.Marked )
					{
						Communication.Connection.SetBACnetAddress( d.Address, d.IP );
						Invoke( setTotalLabelInvoke, new object[] {"Total progress for device instance " + d.Instance.ToString() + ":"} );
						if( ! downloadDevice() ) ret = false;
					}
				}
			}
			else
			{
				ret = downloadDevice();
			}
			Communication.Connection.Close();
			// The Information box makes showMessage close the form once the upload has succeeded.
			if( ret ) Invoke( showMessageInvoke, new object[] {"Software upload finished.", "Information",
				MessageBoxButtons.OK, MessageBoxIcon.Information} );
		}


		/// <summary>
		/// Example with the manual panel and log shown: 161 + 177 + 260 + 30 = 628.
		/// </summary>
		private void checkBoxShowLogs_CheckedChanged( object sender, System.EventArgs e )
		{
			textBoxLog.Visible = checkBoxShowLogs.Checked;
			int l1 = 0;
			if( panelManual.Visible ) l1 = panelManual.Height;
			int l2 = 0;
			if( textBoxLog.Visible ) l2 = textBoxLog.Height;
			Height = l1 + panelUpdate.Height + l2 + 30;
		}

		private void buttonUpdate_Click( object sender, System.EventArgs e )
		{
			// The configuration is read on the UI thread before the worker starts. If it cannot be
			// read, the form is disposed.
			textBoxLog.Text = "";
			try
			{
				Communication.Configuration.readConfiguration( Application.StartupPath + @"\Communication.cnf" );
			}
			catch( System.Exception exc )
			{
				MessageBox.Show( this, exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
				this.Dispose(true);
				return;
			}
			ThreadStart downloadThread = new ThreadStart( download );
			thread = new System.Threading.Thread( downloadThread );
			thread.Start();
		}

		private void buttonComSet_Click( object sender, System.EventArgs e )
		{
			try
			{
				// Starts the settings program without waiting for it, so changes are picked up at
				// the next UPLOAD, when the configuration is read again.
				Process proc = Process.Start( Path.Combine( Application.StartupPath, "CommunicationSettings.exe" ) );
			}
			catch( System.Exception exc )
			{
				MessageBox.Show( this, exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Stops the worker and closes the connection before telling the user, then disposes
			// the form.
			MainForm_FormClosing( null, null );
			MessageBox.Show( this, "Application uploading canceled","Message", MessageBoxButtons.OK, MessageBoxIcon.Error );
			Dispose( true );
		}

	}
}
