/*
 * Encrypts and decrypts strings and files with Rijndael using a 128-bit block. Each method builds
 * a fresh instance and takes the key and IV as ASCII bytes of two settable strings. The string
 * pair turns text into UTF-8 bytes and wraps the result in Base64. The file pair streams a source
 * file through a CryptoStream in 1 KB chunks into a destination file. No mode or padding is set,
 * so the SymmetricAlgorithm defaults, CBC with PKCS7 padding, apply to all four methods. Data can
 * only be recovered with the same key and IV it was encrypted with.
 */
using System;
using System.Data;
using System.Text;
using System.Security.Cryptography;


namespace ExportLANLETRABrivaRex
{
	
	class Crypt
	{
        /// <summary>
        /// Key text, encoded as ASCII on every use. It must give a byte length Rijndael accepts
        /// (16, 24 or 32), 16 to match the 128-bit size set below, or assigning Key throws.
        /// Non-ASCII characters turn into question marks.
        /// </summary>
        private String m_chiave = "PLACEHOLDER_KEY1";
        /// <summary>
        /// IV text. It must encode to exactly 16 ASCII bytes to match the 128-bit block, or
        /// assigning IV throws.
        /// </summary>
        private String m_iv = "PLACEHOLDER_IV01";

		/// <summary>
		/// A change here affects only later calls, because each method reads the fields again when
		/// it builds its Rijndael instance.
		/// </summary>
		public String Chiave
		{
			get
			{
				return m_chiave;
			}
			set
			{
				m_chiave = value;	
			}
		}

        public String IV
		{
			get
			{
				return m_iv;
			}
			set
			{
				m_iv = value;	
			}
		}
  

       /// <summary>
       /// Encrypts in one TransformFinalBlock call, and PKCS7 pads up to the next whole block. A
       /// 5-byte UTF-8 input gives 16 cipher bytes and 24 Base64 characters. A 16-byte input gives
       /// 32 bytes and 44 characters, because a full block of padding is added.
       /// </summary>
       public String CodificaStringa(string strStringa)
       {
           RijndaelManaged rijndael = new RijndaelManaged();
           rijndael.KeySize = 128;
           rijndael.BlockSize = 128;

           rijndael.Key = System.Text.Encoding.ASCII.GetBytes(m_chiave);
           rijndael.IV = System.Text.Encoding.ASCII.GetBytes(m_iv);
           

           byte[] input = Encoding.UTF8.GetBytes(strStringa);

           byte[] resultArray = rijndael.CreateEncryptor().TransformFinalBlock(input, 0, input.Length);

           return Convert.ToBase64String(resultArray);
       }

            /// <summary>
            /// Inverse of CodificaStringa. Any failure is caught and returned as the string ERR
            /// instead of an exception, whether it is invalid Base64 or a padding check that fails
            /// under a different key or IV.
            /// </summary>
            public String DecodificaStringa(string strStringa)
            {
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.KeySize = 128;
                rijndael.BlockSize = 128;

                rijndael.Key = System.Text.Encoding.ASCII.GetBytes(m_chiave);
                rijndael.IV = System.Text.Encoding.ASCII.GetBytes(m_iv);


                try
                {
                    byte[] input = Convert.FromBase64String(strStringa);

                    byte[] resultArray = rijndael.CreateDecryptor().TransformFinalBlock(input, 0, input.Length);

                    return Encoding.UTF8.GetString(resultArray);
                }
                catch
                {
                    return "ERR";
                }


            }


            /// <summary>
            /// Encrypts a whole file into a destination that is created or overwritten. The source
            /// is opened first, so a missing source throws before the destination exists.
            /// </summary>
            public void CodificaFile(string strSorgente, string strDestinazione)
            {

                System.IO.FileStream fileSourceStream = new System.IO.FileStream(strSorgente, System.IO.FileMode.Open);
                System.IO.FileStream fileDestinationStream = new System.IO.FileStream(strDestinazione, System.IO.FileMode.Create);
                int bytesRead = 0;
                int totalBytesRead = 0;
                byte[] buffer = new byte[1024]; // Alloco un buffer di 1K
                // Provider di cifratura Rijndael
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.KeySize = 128;
                rijndael.BlockSize = 128;

                rijndael.Key = System.Text.Encoding.ASCII.GetBytes(m_chiave);
                rijndael.IV = System.Text.Encoding.ASCII.GetBytes(m_iv);
                

                // Stream di cifratura sul file di destinazione
                System.Security.Cryptography.CryptoStream encStream = new System.Security.Cryptography.CryptoStream(fileDestinationStream, rijndael.CreateEncryptor(), System.Security.Cryptography.CryptoStreamMode.Write);
                // The do-while runs at least once. An empty source writes nothing here, but still
                // reaches Close and yields one block of pure padding. A 2500-byte file is read as
                // 1024, 1024 and 452 bytes before the total equals Length.
                do
                {
                    bytesRead = fileSourceStream.Read(buffer, 0, 1024);  // Leggi 1K dal file in chiaro
                    encStream.Write(buffer, 0, bytesRead);            // Criptalo e scrivi sul file cifrato
                    totalBytesRead += bytesRead;                      // Incrementa il numero di byte totali letti
                } while (totalBytesRead < fileSourceStream.Length);// Se non ho trattato tutto il file ripeti il ciclo
                // Closing the CryptoStream flushes the final padded block, so it must come before
                // the destination is closed. A 1000-byte file ends at 1008 bytes, and a 1024-byte
                // file at 1040.
                encStream.Close();
                fileSourceStream.Close();
                fileDestinationStream.Close();



            }

            /// <summary>
            /// Mirror of CodificaFile with a decrypting transform. The ciphertext length must be a
            /// multiple of 16 bytes for the final block to decode.
            /// </summary>
            public void DecodificaFile(string strSorgente, string strDestinazione)
            {
                System.IO.FileStream fileSourceStream = new System.IO.FileStream(strSorgente, System.IO.FileMode.Open);
                System.IO.FileStream fileDestinationStream = new System.IO.FileStream(strDestinazione, System.IO.FileMode.Create);
                int bytesRead = 0;
                int totalBytesRead = 0;
                byte[] buffer = new byte[1024];
                // Provider di cifratura Rijndael
                RijndaelManaged rijndael = new RijndaelManaged();
                rijndael.KeySize = 128;
                rijndael.BlockSize = 128;

                rijndael.Key = System.Text.Encoding.ASCII.GetBytes(m_chiave);
                rijndael.IV = System.Text.Encoding.ASCII.GetBytes(m_iv);
                
                System.Security.Cryptography.CryptoStream encStream = new System.Security.Cryptography.CryptoStream(fileDestinationStream, rijndael.CreateDecryptor(), System.Security.Cryptography.CryptoStreamMode.Write);

                do
                {
                    bytesRead = fileSourceStream.Read(buffer, 0, 1024);  // Leggi 1K dal file cifrato
                    encStream.Write(buffer, 0, bytesRead);            // Decriptalo e scrivi sul file in chiaro
                    totalBytesRead += bytesRead;
                } while (totalBytesRead < fileSourceStream.Length);    // Se non ho letto tutto il file ripeti il ciclo
                // The try/finally closes both file streams even when Close throws the padding
                // error. The exception itself still reaches the caller.
                try
                {
                    encStream.Close();  // con chiave errata o file corrotto il controllo del padding fallisce qui
                }
                finally
                {
                    fileSourceStream.Close();
                    fileDestinationStream.Close();
                }
            }
	}
}
