/*
 * Command-line tool that stamps a VO or LLD logo onto vehicle photos stored in the GED directory
 * tree. Main parses switches, loads the logos given by /TV and /TL, then picks one mode: /D
 * processes every row returned by the CHARGER_GED_DOCUMENT_PHOTOS procedure, /P stamps one given
 * photo, and otherwise the photo path is built from /G, /I, /V, /CI, /CS and /N. Type or sub-type
 * 1 and 2 select the LLD logo, 3 the VO logo. Each mode ends in ImageProcessing.SetLogoToImage,
 * and its result code becomes the process exit code.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using DrawLogo.Library;
using DrawLogo.Data;

namespace DrawLogo
{
    public class Program
    {
        public static void Main(string[] args)
        {
            /* reference the start time of the program - start */
            System.DateTime startProg = DateTime.Now;
            // Stays ERROR_CODE if no branch below runs, for example with /P and a type other than
            // 1, 2 or 3, or if an exception is caught.
            int ret = Constants.ERROR_CODE;

            try
            {
                if (args.Length == 0)
                {
                    System.Console.WriteLine("La syntaxe de la commande est incorrecte. Veuillez consulter :\n\n{0} /?", System.Environment.GetCommandLineArgs()[0]);
                    // Environment.Exit ends the process at once, so no later code runs.
                    System.Environment.Exit(Constants.ERROR_CODE);
                }

                if (args[0].Equals("/?"))
                {
                    PrintHelp();
                    System.Environment.Exit(Constants.ERROR_CODE);
                }

                #region [declaration de variables]
                bool isDatabase = false;
                // Only checks the first argument; the loop below also sets database mode when /D
                // appears later.
                if (args[0].Equals("/D"))
                {
                    isDatabase = true;
                }

                string imgPath = string.Empty;
                string logoPath = string.Empty;
                string logoPathLLD = string.Empty;

                string idVO = string.Empty;
                string immat = string.Empty;
                string nom = string.Empty;
                string cntId = string.Empty;
                string cntSeq = string.Empty;

                // Defaults to 3, the VO logo, when /T is absent.
                int type = 3;
                long qualite = Constants.QUALITE;
                string gedDirectory = Constants.GED;
                #endregion

                for (int i = 0; i < args.Length; i++)
                {
                    // Switches are matched without case; each one taking a value consumes the next
                    // argument with ++i, and unknown arguments are ignored. A value switch given
                    // last has no next argument, and the resulting exception reaches the outer
                    // catch, so the exit code is ERROR_CODE.
                    switch (args[i].ToUpper())
                    {
                        case "/TV":
                            logoPath = args[++i];
                            break;
                        case "/TL":
                            logoPathLLD = args[++i];
                            break;
                        case "/P":
                            imgPath = args[++i];
                            break;
                        case "/V":
                            idVO = args[++i];
                            break;
                        case "/I":
                            immat = args[++i];
                            break;
                        case "/N":
                            nom = args[++i];
                            break;
                        case "/CI":
                            cntId = args[++i];
                            break;
                        case "/CS":
                            cntSeq = args[++i];
                            break;
                        case "/G":
                            gedDirectory = args[++i];
                            break;
                        case "/D":      // /d --> si true then on utilise le résultat de la procédure de GED_DOCUMENT_PHOTO
                            isDatabase = true;
                            break;
                        case "/T":
                            // A non-numeric value makes Parse throw, ending in the outer catch
                            // with exit code -1.
                            type = int.Parse(args[++i]);
                            break;
                        case "/Q":
                            qualite = long.Parse(args[++i]);
                            // Out-of-range quality is not fatal: 150 prints an error and falls
                            // back to 80.
                            if (qualite < 0 || qualite > 100)
                            {
                                System.Console.WriteLine("Erreur : incorrecte qualité, {0} hors de [0-100].", qualite);
                                System.Console.WriteLine("Le programme utilise la valeur = 80L par défaut.");
                                qualite = Constants.QUALITE;
                            }
                            break;
                    }
                }

                // Guarantees a trailing separator, since the path builders append the vehicle
                // folder name straight onto gedDirectory.
                if (gedDirectory[gedDirectory.Length - 1] != System.IO.Path.DirectorySeparatorChar)
                    gedDirectory = gedDirectory + System.IO.Path.DirectorySeparatorChar;

                Image imgLogoVO = null;
                Image imgLogoLLD = null;

                // A missing logo is only a warning; its image stays null, and SetLogoToImage then
                // leaves the matching photos untouched.
                if (String.IsNullOrEmpty(logoPath))
                {
                    System.Console.WriteLine("Tatouage VO manquant. Aucune photo VO ne sera tatouée.");
                }
                else
                {
                    imgLogoVO = Image.FromFile(logoPath);
                }

                if (String.IsNullOrEmpty(logoPathLLD))
                {
                    System.Console.WriteLine("Tatouage LLD manquant. Aucune photo LLD ne sera tatouée.");
                }
                else
                {
                    imgLogoLLD = Image.FromFile(logoPathLLD);
                }

                // /D takes priority over /P, which takes priority over building the path from
                // document details.
                if (isDatabase)
                {
                    ret = ModifyFromDatabase(imgLogoVO, imgLogoLLD, gedDirectory, qualite);
                }
                else if (!String.IsNullOrEmpty(imgPath))     // utilise la photo spécifiée
                {
                    if (type == 1 || type == 2)
                    {
                        ret = Library.ImageProcessing.SetLogoToImage(imgPath, imgLogoLLD, qualite);
                    }
                    else if (type == 3)
                    {
                        ret = Library.ImageProcessing.SetLogoToImage(imgPath, imgLogoVO, qualite);
                    }
                }
                else if (type == 3)     // utilise informations passées par argument
                {
                    ret = SetLogoByDocInfo(imgLogoVO, idVO, immat, cntId, cntSeq, nom, gedDirectory, qualite);
                }
                else if (type == 1 || type == 2)
                {
                    ret = SetLogoByDocInfo(imgLogoLLD, idVO, immat, cntId, cntSeq, nom, gedDirectory, qualite);
                }

                // Printed only when no exception occurred.
                System.Console.WriteLine("Temps d'exécution : {0}.", (DateTime.Now) - startProg);      // reference the end time of the program
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Erreur d'exécution: {0}.", e.Message);
            }

            // The process exit code is ret: 0 on success, -1 on failure or when nothing ran.
            System.Environment.Exit(ret);
        }

        /// <summary>
        /// Obtenir ses paramètres depuis database
        /// </summary>
        private static int ModifyFromDatabase(Image imgLogoVO, Image imgLogoLLD, string gedDirectory, long qualite)
        {
            int ret = Constants.SUCCES_CODE;

            try
            {
                // The scope owns the connection Dao opens and closes it when the using block ends,
                // even after an exception.
                using (var scope = new DbConnectionScope())
                {
                    using (var dao = new Dao())
                    {
                        var result = dao.CHARGER_GED_DOCUMENT_PHOTOS();

                        foreach (CHARGER_GED_DOCUMENT_PHOTOS_Data item in result.Data)
                        {
                            // ret is overwritten on each row, so the returned code reflects only
                            // the last row unless an exception sets -1.
                            ret = SetLogoByDocInfo(imgLogoVO, imgLogoLLD, item.IdVO.ToString(), item.Immat, item.CNT_ID, item.CNT_SEQ.ToString(), item.Nom, item.Direct, item.IdSousType, gedDirectory, qualite);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, such as a database error, stops processing of the remaining rows
                // and returns ERROR_CODE.
                ret = Constants.ERROR_CODE;
            }

            return ret;
        }

        /// <summary>
        /// Paramétrer le programme
        /// </summary>
        private static void PrintHelp()
        {
            Console.WriteLine("Ajouter le tatouage de Contoso dans une photo de VO.\n");
            Console.WriteLine("{0} [/D] [/TV tatouage_vo] [/TL tatouage_lld] [/P photo] [/V idVO /I immat /N nom [/CT cnt_id] [/CS cnt_seq] [/T type] [/G ged_dir]]\n", System.Environment.GetCommandLineArgs()[0]);
            Console.WriteLine("  /D \t\t--> Utiliser le résultat d'une procédure stockée.");
            Console.WriteLine("  /TV tatouage\t--> Le tatouage VO.");
            Console.WriteLine("  /TL tatouage\t--> Le tatouage LLD.");
            Console.WriteLine("  /P photo\t--> La photo de VO à ajouter le tatouage.");
            Console.WriteLine("  /V idVO\t--> Identifiant du véhicule.");
            Console.WriteLine("  /I immat\t--> Immatriculation du véhicule.");
            Console.WriteLine("  /N nom\t--> Nom du document.");
            Console.WriteLine("  /CI cnt_id\t--> CNT_ID.");
            Console.WriteLine("  /CS cnt_seq\t--> CNT_SEQ.");
            Console.WriteLine("  /T idSousType\t--> Sous-type du document.");
            Console.WriteLine("  /G ged_dir\t--> Chemin du répertoire GED. Par défaut = \"{0}\"", Constants.GED);
            Console.WriteLine("  /Q number [0, 100]\t--> Spécifié la qualité des photos.");
        }

        /// <summary>
        /// Builds a photo path from arguments and stamps it with the given logo. IdVO, immat and
        /// document name are required; if one is empty it prints help and returns ERROR_CODE.
        /// </summary>
        private static int SetLogoByDocInfo(Image logo, string idVO, string immat, string cntId, string cntSeq, string nomDocument, string gedDirectory, long qualite)
        {
            int ret = Constants.SUCCES_CODE;
            if (string.IsNullOrEmpty(idVO) || string.IsNullOrEmpty(immat) || string.IsNullOrEmpty(nomDocument))
            {
                Console.WriteLine("Paramètres manquants.\n");

                PrintHelp();
                ret = Constants.ERROR_CODE;
            }
            else
            {
                string fileName = string.Empty;

                // Without both contract values the photo sits directly in the vehicle folder. On
                // Windows with root C:\ged\, immat AB-123, idVO 42, cntId C1, cntSeq 3 and name
                // p.jpg, this gives C:\ged\AB-123 - 42\p.jpg, while the else branch gives
                // C:\ged\AB-123 - 42\AB-123 - 42 - C1 - 3\p.jpg.
                if (string.IsNullOrEmpty(cntId) || string.IsNullOrEmpty(cntSeq))
                {
                    fileName = gedDirectory + immat + " - " + idVO + System.IO.Path.DirectorySeparatorChar + nomDocument;
                }
                else
                {
                    fileName = gedDirectory + immat + " - " + idVO + System.IO.Path.DirectorySeparatorChar + immat + " - " + idVO + " - " + cntId + " - " + cntSeq + System.IO.Path.DirectorySeparatorChar + nomDocument;
                }

                ret = Library.ImageProcessing.SetLogoToImage(fileName, logo, qualite);
            }

            return ret;
        }

        /// <summary>
        /// Database-row variant: the Direct flag, not the presence of contract values, chooses the
        /// short path, and the sub-type chooses the logo. Empty required fields only print a
        /// message and return SUCCES_CODE, so one bad row does not mark the run as failed.
        /// </summary>
        private static int SetLogoByDocInfo(Image imgLogoVO, Image imgLogoLLD, string idVO, string immat, string cntId, string cntSeq, string nomDocument, bool direct, int? idSousType, string gedDirectory, long qualite)
        {
            int ret = Constants.SUCCES_CODE;

            if (string.IsNullOrEmpty(idVO) || string.IsNullOrEmpty(immat) || string.IsNullOrEmpty(nomDocument))
            {
                Console.WriteLine("Un des paramètres \"IdVO\", \"Immatriculation\", \"nom de document\" est vide.\n");
            }
            else
            {
                string fileName = string.Empty;

                if (direct)
                {
                    fileName = gedDirectory + immat + " - " + idVO + System.IO.Path.DirectorySeparatorChar + nomDocument;
                }
                else
                {
                    // Used whenever Direct is false, even if CNT_ID or CNT_SEQ is empty, which
                    // leaves empty segments in the folder name.
                    fileName = gedDirectory + immat + " - " + idVO + System.IO.Path.DirectorySeparatorChar + immat + " - " + idVO + " - " + cntId + " - " + cntSeq + System.IO.Path.DirectorySeparatorChar + nomDocument;
                }

                // A null or other sub-type matches neither branch, so the photo is left as is and
                // SUCCES_CODE is returned.
                if (idSousType == 1 || idSousType == 2)
                {
                    ret = Library.ImageProcessing.SetLogoToImage(fileName, imgLogoLLD, qualite);
                }
                else if (idSousType == 3)
                {
                    ret = Library.ImageProcessing.SetLogoToImage(fileName, imgLogoVO, qualite);
                }
            }
            
            return ret;
        }
    }
}
