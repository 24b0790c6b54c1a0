/*
 * Encrypts and decrypts strings with Rijndael using constant key and IV strings, converting text
 * through Config.enc_shift_jis and carrying ciphertext as Base64, and also produces hex digests of
 * files. EnCrypt and DeCrypt each build a new RijndaelManaged configured by InitRijndaeInfo, so
 * they agree only while both see the same settings. Changing the key, IV, mode, padding or
 * encoding makes earlier ciphertext unreadable.
 */
using System;
using System.Linq;
using System.Text;

namespace InsMan.Cmn
{
    public static class Crypt
    {
        /// <summary>
        /// The bytes of these strings under Shift-JIS become the IV and key: the IV must come to
        /// exactly 16 bytes for the 128-bit block, and the key to 16, 24 or 32 bytes.
        /// </summary>
        private const string AesIV = @"AES_IV_PLACEHOLD";   
        private const string AesKey = @"AES_KEY_PLACEHOLDER_24CH";   

        /// <summary>
        /// Assigning Key resets KeySize to the key's own byte length, so the key size actually used
        /// comes from AesKey, not the KeySize line. A key or IV of invalid length makes its
        /// assignment throw; this is logged and reported as false.
        /// </summary>
        static bool InitRijndaeInfo(ref System.Security.Cryptography.RijndaelManaged aes)
        {
            // 暗号アルゴリズムの共有キーとベクタを設定
            // 共有キーは必ず8バイト以上にすること

            // 共有キーは実際に使われるものより大きいキーをセットした場合、キー長は自動で切り詰められます。
            // 実際に使われるキーより小さいキーに対しては、GetBytesメソッドの中で例外が発生します。

            try
            {
                aes.BlockSize = 128;    // デフォルトは128らしい
                aes.KeySize = 128; // デフォルトは256らしい
                aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7; // 全部共通だが普通にPKCS7
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;   // 全部共通だが googleはコードブック
                aes.Key = Config.enc_shift_jis.GetBytes(AesKey);    // 鍵
                aes.IV = Config.enc_shift_jis.GetBytes(AesIV);  // 初期化ベクトル、ここでは鍵で利用した値を再利用。ランダムの方が良い。ただし、可逆でないといけない
            }
            catch (Exception e)
            {
                Log.InstallStep("暗号化・複合化処理の初期化失敗：" + e.Message, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The whole plaintext goes in one Write, and FlushFinalBlock adds PKCS7 padding, so the
        /// output is the next multiple of 16 bytes. For example, 5 bytes become 16, which is 24
        /// Base64 characters, while 16 bytes become 32, which is 44 characters.
        /// </summary>
        public static string EnCrypt(string text)
        {
            System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();

            InitRijndaeInfo(ref aes);
            
            string encryptString = string.Empty;
            // RijndaelManagedクラスの暗号化オブジェクトを作る
            System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor();

            // 暗号化したデータの出力ストリームを作る
            using (System.IO.MemoryStream encryptStreamBacking = new System.IO.MemoryStream())
            {
                // ToArray runs after FlushFinalBlock and before the CryptoStream is disposed;
                // reading earlier would miss the final padded block.
                using (System.Security.Cryptography.CryptoStream encryptStream = new System.Security.Cryptography.CryptoStream(encryptStreamBacking, encryptor, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    // 引数で指定された文字列をバイト配列に変える
                    byte[] tBytes = Config.enc_shift_jis.GetBytes(text);

                    // 書き出された元データに対して、暗号化ストリームの書き込みを行う
                    // 一度に全てのデータを処理するので、Writeメソッドを一回だけ実行する
                    encryptStream.Write(tBytes, 0, tBytes.Length);

                    // 結果を反映し、ストリームを閉じる
                    encryptStream.FlushFinalBlock();

                    // 出力ストリームの前方フィールドに書き込まれたデータをバイト配列として取り出す
                    byte[] eBytes = encryptStreamBacking.ToArray();

                    // Base64フォーマット文字列に変換する
                    encryptString = System.Convert.ToBase64String(eBytes);

                }
            }

            return encryptString;
        }

        /// <summary>
        /// Returns an empty string when the input is not valid Base64. Other failures, such as a
        /// CryptographicException from bad padding, are not caught here.
        /// </summary>
        public static string DeCrypt(string cryptText)
        {
            // 複号処理が復帰したか
            string decryptString = string.Empty;

            try
            {
                System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();

                InitRijndaeInfo(ref aes);

                // Base64フォーマット文字列をバイト配列に戻す
                byte[] eBytes = System.Convert.FromBase64String(cryptText);

                // 複号プロバイダオブジェクトを作る
                System.Security.Cryptography.ICryptoTransform decryptor = aes.CreateDecryptor();

                // 複号したデータの出力ストリームを作る
                using (System.IO.MemoryStream decryptStreamBacking = new System.IO.MemoryStream(eBytes))
                {
                    // The buffer is sized to the ciphertext, which is never shorter than the PKCS7
                    // plaintext. readLength, not dBytes.Length, bounds the decode so the
                    // zero-filled tail is not turned into characters.
                    using (System.Security.Cryptography.CryptoStream decryptStream = new System.Security.Cryptography.CryptoStream(decryptStreamBacking, decryptor, System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        // 受け取った入力データだけを出力できたらいいなーと思い
                        // 書き込みストリーム内のバッファ分だけ読み出す
                        byte[] dBytes = new byte[eBytes.Length];

                        // 書き出されたデータに対して、複合化ストリームの読み取りを行う
                        // 一度に全てのデータを処理するので、Readメソッドを一回だけ実行する
                        int readLength = decryptStream.Read(dBytes, 0, dBytes.Length);

                        // バイト配列を文字列に変える
                        decryptString = Config.enc_shift_jis.GetString(dBytes, 0, readLength);
                    }
                }
            }
            catch (FormatException e)
            {
                Log.InstallStep("複合化の失敗：" + e.Message, true);
                return string.Empty;
            }

            return decryptString;
        }

        #region Hash有効化
        /// <summary>
        /// 指定したファイルのMD5ハッシュ値を計算し、小文字の文字列にして返す
        /// </summary>
        /// <param name="filePath">MD5ハッシュ値を計算するファイルのパス</param>
        /// <returns>計算されたハッシュ値</returns>
        public static string CheckMD5(string filePath)
        {
            //ファイルを開く
            System.IO.FileStream fs =
                new System.IO.FileStream
                (filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            //MD5オブジェクトを作成
            System.Security.Cryptography.MD5CryptoServiceProvider md5 =
                new System.Security.Cryptography.MD5CryptoServiceProvider();

            //ハッシュ値を計算する
            byte[] bs = md5.ComputeHash(fs);

            //リソースを解放する
            md5.Clear();
            fs.Close();

            //byte配列を16進の文字列に変換する
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // "x2" writes each byte as two lowercase hex digits, so the 16-byte MD5 becomes 32
            // characters.
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }

            //小文字の文字列を返す
            return sb.ToString();
        }

        /// <summary>
        /// 指定したファイルのSHA256ハッシュ値を計算し、小文字の文字列にして返す
        /// </summary>
        /// <param name="filePath">SHA256ハッシュ値を計算するファイルのパス</param>
        /// <returns>計算されたハッシュ値</returns>
        public static string CheckSHA256(string filePath)
        {
            //ファイルを開く
            System.IO.FileStream fs =
                new System.IO.FileStream
                (filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);

            //SHA256オブジェクトを作成
            System.Security.Cryptography.SHA256CryptoServiceProvider md5 =
                new System.Security.Cryptography.SHA256CryptoServiceProvider();

            //ハッシュ値を計算する
            byte[] bs = md5.ComputeHash(fs);

            //リソースを解放する
            md5.Clear();
            fs.Close();

            //byte配列を16進の文字列に変換する
            //MD5は128ビットまで
            //SHA256は256ビットまで
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Same conversion as CheckMD5, though the variable md5 here holds a
            // SHA256CryptoServiceProvider; its 32-byte digest becomes 64 characters.
            foreach (byte b in bs)
            {
                sb.Append(b.ToString("x2"));
            }

            //小文字の文字列を返す
            return sb.ToString();
        }
        #endregion
    }
}
