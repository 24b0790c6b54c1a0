/*
 * Shows a Windows Forms open or save file dialog and writes the chosen path into a named shared
 * memory region given by the caller, so another process can read it there. The constructor stores
 * the region's name and makes the form's window a child of whichever window is in the foreground.
 * Both dialog methods open the region through OpenSharedMemory and write the path's characters
 * from the start of it. Nothing is written when the user cancels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WinFileAccess
{
    public class FileAccessDialog : Form
    {
        private string SharedMemoryName;

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        public FileAccessDialog(string sharedMemoryName)
        {
            this.SharedMemoryName = sharedMemoryName;
            // Reading this.Handle on the next line creates the form's window, so it can be
            // attached to the foreground window as it is at this moment.
            IntPtr parent = GetForegroundWindow();
            SetParent(this.Handle, parent);
        }

        public void OpenSelectDialog(string title, string filter)
        {
            OpenFileDialog o = new OpenFileDialog();
            o.Title = title;
            o.Filter = filter;
            if (o.ShowDialog() == DialogResult.OK)
            {
                char[] fileName = o.FileName.ToArray();
                MemoryMappedFile mmf = OpenSharedMemory();
                var view = mmf.CreateViewAccessor();
                // Each char is written as two UTF-16 bytes from byte 0; only the path's characters
                // go in, with no length prefix or terminator.
                view.WriteArray(0L, fileName, 0, fileName.Length);
            }
        }

        public void OpenSaveDialog()
        {
            SaveFileDialog s = new SaveFileDialog();
            s.Title = "名前を付けて保存する";
            s.Filter = "Image Data (.jpg)|*.jpg";
            if (s.ShowDialog() == DialogResult.OK)
            {
                char[] fileName = s.FileName.ToArray();
                MemoryMappedFile mmf = OpenSharedMemory();
                var view = mmf.CreateViewAccessor();
                view.WriteArray(0L, fileName, 0, fileName.Length);
                // Unlike the select dialog, the form closes itself here after writing;
                // Program.Main also closes it afterwards.
                Close();
            }
        }

        /// <summary>
        /// Under Mono a named mapping is visible only inside the process that created it, so where
        /// the platform is not Windows the mapping of that name is the file /dev/shm/&lt;name&gt;.
        /// </summary>
        private MemoryMappedFile OpenSharedMemory()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // The mapping must already exist under this name, or OpenExisting throws.
                return MemoryMappedFile.OpenExisting(SharedMemoryName);
            }
            return MemoryMappedFile.CreateFromFile("/dev/shm/" + SharedMemoryName, System.IO.FileMode.Open);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // FileAccessDialog
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(284, 261);

            // Form Settings
            Name = "FileAccessDialog";

            Text = "Form1";
            TopMost = true;

            ResumeLayout(false);

        }

    }
}
