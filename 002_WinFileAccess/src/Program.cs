/*
 * Reads the command-line arguments, checks them, and runs a single file dialog whose result is
 * handed back through shared memory. "-m <name>" names the region. "--select" followed by
 * "--image", "--vr" or "--sv" chooses an open dialog with the matching title and filter. "--save"
 * chooses the JPEG save dialog. The program ends without showing anything when the name is
 * missing, when both modes are given, or when select has no recognized type.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace WinFileAccess
{
    static class Program
    {
        private enum DataType
        {
            Image,
            VRdata,
            SVdata,
            Any
        }

        private static readonly string ImageSelectTitle = "画像を選択してください";
        private static readonly string ImageSelectFilter = "JPEG (*.jpeg; *.jpg)|*.jpeg;*.jpg|PNG (*.png)|*.png";

        private static readonly string VRdataSelectTitle = "VR 3Dデータを選択してください";
        private static readonly string VRdataSelectFilter = "VR 3D Data (.bytes)|*.bytes";

        private static readonly string SVdataSelectTitle = "3Dデータを選択してください";
        private static readonly string SVdataSelectFilter = "A’s Smart Viewer File|*.asvf";

        [STAThread]
        static void Main(string[] args)
        {
            // 引数の解析
            string SharedMemoryName = null;
            bool Select = false, Save = false;
            DataType SelectType = DataType.Any;

            // Values after "-m" and "--select" are not skipped, so each is checked again as a
            // flag. For example, with args "-m --save", i=0 sets the name to "--save", and i=1
            // then sets Save.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "-m")
                { // 共有メモリの名前を指定
                    // If "-m" is the last argument, the name stays null and the check below ends
                    // the program.
                    if (i + 1 < args.Length)
                    {
                        SharedMemoryName = args[i + 1];
                    }
                }
                else if (args[i] == "--select")
                { // 開くファイルの選択モード
                    Select = true;
                    // If "--select" is last, SelectType stays Any, which the check below rejects.
                    if (i + 1 >= args.Length)
                    { // 不正な引数
                        break;
                    }
                    // An unrecognized value leaves SelectType unchanged, so with repeated
                    // "--select" flags the last recognized type is kept.
                    if (args[i + 1] == "--image")
                    { // JPEG, PNG
                        SelectType = DataType.Image;
                    }
                    else if (args[i + 1] == "--vr")
                    { // .bytes
                        SelectType = DataType.VRdata;
                    }
                    else if (args[i + 1] == "--sv")
                    { // .asvf
                        SelectType = DataType.SVdata;
                    }
                }
                else if (args[i] == "--save")
                { // ファイルを保存するモード
                    Save = true;
                }
            }

            // Main returns here before any window is created, which ends the process.
            if (SharedMemoryName == null)
            { // 不正な引数
                Application.Exit(new CancelEventArgs());
                return;
            }

            if ((Select && Save))
            { // 不正な引数
                Application.Exit(new CancelEventArgs());
                return;
            }

            if (Select && SelectType == DataType.Any)
            { // 不正な引数
                Application.Exit(new CancelEventArgs());
                return;
            }

            // Both settings must be made before the first window is created, and the next line
            // creates it.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            FileAccessDialog dialog = new FileAccessDialog(SharedMemoryName);
            if (Select)
            {
                switch(SelectType)
                {
                    case DataType.Image:
                        dialog.OpenSelectDialog(ImageSelectTitle, ImageSelectFilter);
                        break;
                    case DataType.VRdata:
                        dialog.OpenSelectDialog(VRdataSelectTitle, VRdataSelectFilter);
                        break;
                    case DataType.SVdata:
                        dialog.OpenSelectDialog(SVdataSelectTitle, SVdataSelectFilter);
                        break;
                    default:
                        Application.Exit(new CancelEventArgs());
                        return;
                }
            }
            else if (Save)
            {
                dialog.OpenSaveDialog();
            }

            // This line is also reached when neither mode was given; in that case no dialog is
            // shown and nothing is written to shared memory.
            dialog.Close();
            dialog.Dispose();
        }
    }
}
