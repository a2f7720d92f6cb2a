/*
 * Writes timestamped diagnostic lines to log.txt in a BatteryCare folder under the user's roaming
 * application-data directory. It creates the folder when needed and starts the file over once it
 * passes 1 MiB. Each call opens, writes one line and closes the file, so no writer stays open
 * between calls.
 */
using System;
using System.IO;

namespace BatteryCareAux
{
    class Files
    {
        private static String pathUserFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
              + Path.DirectorySeparatorChar + "BatteryCare";
       
        private static string filenameLog = "log.txt";

        public Files()
        {
        }
         

        public static void escreveLog(String str)
        {

            String NOMEFICHEIRO_PATH = pathUserFolder + Path.DirectorySeparatorChar + filenameLog;
            StreamWriter sw;
            DateTime myDateTime = DateTime.Now;
            FileInfo fi = new FileInfo(NOMEFICHEIRO_PATH);

            try
            {
                Directory.CreateDirectory(pathUserFolder);
                if (!File.Exists(NOMEFICHEIRO_PATH))
                {
                    sw = File.CreateText(NOMEFICHEIRO_PATH);

                }
                else
                {

                    // 1048576 bytes is 1 MiB; a larger file is deleted and recreated, so all
                    // earlier entries are lost rather than rotated.
                    if (fi.Length > 1048576)
                    {
                        File.Delete(NOMEFICHEIRO_PATH);
                        sw = File.CreateText(NOMEFICHEIRO_PATH);
                    }
                    else
                    {
                        sw = File.AppendText(NOMEFICHEIRO_PATH);
                    }


                }

                
                sw.WriteLine(myDateTime.ToShortDateString() + " " + myDateTime.ToLongTimeString() + " AUX -> " + str);

                sw.Close();
            }
            catch (Exception e)
            {
                // I/O errors inside the try are only printed to the console and not rethrown, so a
                // failed log write does not stop the caller.
                Console.WriteLine("ERRO AO GUARDAR: " + e);
            }

        }
    }
}
