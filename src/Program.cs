/*
 * Entry point that copies a BatteryCareUpdater.exe into a destination folder passed on the command
 * line, logging each step through Files.escreveLog. If updatefiles\BatteryCareUpdater.exe exists
 * beside the program, aplicarUpdaterZip copies it along with per-language resource DLLs; otherwise
 * aplicarUpdater copies a file named EXE. Both copy only when the source length equals the number
 * LoadSize reads from sizes.txt. Main tries up to three times. With no arguments it only logs
 * "Run".
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO;



namespace BatteryCareAux
{
    static class Program
    {

       



        /// <summary>
        /// Ponto de entrada principal para a aplicação.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {

           

            // The arguments are joined with single spaces and trimmed to rebuild one path that was
            // split at its spaces, e.g. {"C:\Program", "Files\BatteryCare"} becomes "C:\Program
            // Files\BatteryCare".
            string teste = "";
 
            Files.escreveLog("Run");

            if (args.Length > 0)
            {
               
                foreach (string arg in args)
                {
                    teste += arg + " ";
                }
                teste = teste.Trim();

                Files.escreveLog("Path: " + teste);
                Files.escreveLog("MY PATH: " + Application.StartupPath);

                // Up to three attempts, waiting 3 seconds after each failure; setting i to 99 ends
                // the loop on success. The updatefiles check is repeated on every attempt, so
                // later attempts can take the other branch.
                for(int i=0; i < 3; i++)
                {
                    Files.escreveLog("Attempt " + i);
                    if (System.IO.File.Exists(Application.StartupPath + "\\updatefiles\\BatteryCareUpdater.exe"))
                    {
                        Files.escreveLog("updater EXE - Found!");
                        if (aplicarUpdaterZip(teste))
                        {
                            i = 99;
                        } else {
                            Thread.Sleep(3000);
                        }
 
                    } else
                    {
                        Files.escreveLog("updater EXE - NOT Found!");
                        if (aplicarUpdater(teste))
                        {
                            i = 99;
                        } else
                        {
                            Thread.Sleep(3000);
                        }
                    }

                }//for

                


            } 
      
        }

        /// <summary>
        /// Returns true only when the EXE file's length matches LoadSize and the copy over the
        /// destination BatteryCareUpdater.exe succeeds. Reading Length on a missing file throws,
        /// which is logged before returning false.
        /// </summary>
        public static bool aplicarUpdater(string path)
        {

            bool retorno = 
            false;


            FileInfo fi;
            try
            { 

                fi = new System.IO.FileInfo(Application.StartupPath + "\\EXE");
                Files.escreveLog("EXE exists? " + System.IO.File.Exists(Application.StartupPath + "\\EXE") + " size " + fi.Length);

            } catch (Exception e)
            {

                Files.escreveLog("ERROR, EXE not found: "+e.Message);
                return false;
            }

            // If sizes.txt could not be read, LoadSize returns -1, which no file length equals, so
            // nothing is copied and false is returned.
            if ( (System.IO.File.Exists(Application.StartupPath + "\\EXE")) && (fi.Length == LoadSize())
                )
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);
                    System.IO.File.Copy(Application.StartupPath + "\\EXE", path + "\\BatteryCareUpdater.exe", true);
                    retorno = true;

                    BatteryCareAux.Files.escreveLog("SUCCESS updating BatteryCareUpdater");

                }
                catch (Exception e1)
                {

                    Console.WriteLine("#1 " + e1.Message);
                    BatteryCareAux.Files.escreveLog("Excep #1 " + e1.Message);
                }




            }

            return retorno;


        }

        /// <summary>
        /// Same size check and overwrite as aplicarUpdater, using
        /// updatefiles\BatteryCareUpdater.exe as the source. The return value reflects only the
        /// executable copy.
        /// </summary>
        public static bool aplicarUpdaterZip(string path)
        {

            bool retorno =
            false;
            string[] langs = new string[] { "en-GB", "de-DE", "fr-FR", "tr-TR", "lv-LV", "es-ES", "it-IT", "ru-RU", "da-DK", "pl-PL", "cs-CZ", "nl-NL" };

           
            FileInfo fi;
            string BatteryCareUpdaterZip = Application.StartupPath + "\\updatefiles\\BatteryCareUpdater.exe";

            try
            {

                fi = new System.IO.FileInfo(BatteryCareUpdaterZip);
                Console.WriteLine("UPD existe? " + System.IO.File.Exists(BatteryCareUpdaterZip) + " size " + fi.Length);
                Files.escreveLog("EXE exists? " + System.IO.File.Exists(BatteryCareUpdaterZip) + " size " + fi.Length);

            }
            catch (Exception e)
            {

                Files.escreveLog("ERROR, EXE not found: " + e.Message);
                return false;
            }

            if ((System.IO.File.Exists(BatteryCareUpdaterZip)) && (fi.Length == LoadSize())
                )
            {
                try
                {
                    System.Threading.Thread.Sleep(1000);



                    System.IO.File.Copy(BatteryCareUpdaterZip, path + "\\BatteryCareUpdater.exe", true);
                    retorno = true;

                    BatteryCareAux.Files.escreveLog("SUCCESS updating Updater");

                }
                catch (Exception e1)
                {

                    Console.WriteLine("#1 " + e1.Message);
                    BatteryCareAux.Files.escreveLog("Excep #1 " + e1.Message);
                }




                // Runs whenever the size matched, even if the executable copy failed. Each of the
                // 12 language DLLs is copied into a same-named subfolder of the destination. A
                // missing source or destination folder only logs that language and moves on.
                foreach (string lang in langs)
                {

                    string langPath = Application.StartupPath + "\\updatefiles\\" + lang + "\\BatteryCareUpdater.resources.dll";
 
                    try
                    {
                        System.IO.File.Copy(langPath, path + "\\" + lang + "\\BatteryCareUpdater.resources.dll", true);
                        BatteryCareAux.Files.escreveLog("SUCCESS updating Rsource: " + lang);

                    }
                    catch (Exception e2)
                    {

                        Console.WriteLine("#2 " + e2.Message);
                        BatteryCareAux.Files.escreveLog("Excep #2 " + e2.Message);

                    }


                }
            }

            return retorno;


        }



        /// <summary>
        /// Reads the first line of sizes.txt, splits it on '#' and parses the second part as an
        /// int, e.g. "x#52736" gives 52736. A missing file, an empty file, a line without '#' or a
        /// non-numeric value is logged and gives -1.
        /// </summary>
        public static int LoadSize()
        {

            int retorno = -1;
            try
            {
                using (StreamReader f = File.OpenText(Application.StartupPath + "\\sizes.txt"))
                {

                    retorno =Int32.Parse(f.ReadLine().Split('#')[1]);
                    f.Close();
                }

            }
            catch (Exception e)
            {

                Console.WriteLine("LOAD SIZE \n\n" + e.StackTrace);
                Files.escreveLog("Erro ao carregar sizes.txt " + e);


            }

            return retorno;

        }

    }
}
