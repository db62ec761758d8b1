// Plain stand-in for the separate updater program that UpdateWindowViewModel.InstallUpdate starts.
// It is not the real updater: it copies the files named in the add-file list from
// download/update into the program folder and does nothing else.
// Arguments: "softName" "versionCode" "program path" AddFileList:DeleteFileList updateContent
using System;
using System.IO;

namespace AnswerCardScanner.Update
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: AnswerCardScanner.Update softName versionCode programPath addList:deleteList [content]");
                return 2;
            }
            var programFolder = Path.GetDirectoryName(args[2]);
            var source = Path.Combine(programFolder, "download", "update");
            var addList = Path.Combine(Path.GetTempPath(), args[3].Split(':')[0]);
            foreach (var line in File.ReadAllLines(addList))
            {
                var name = line.Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                var target = Path.Combine(programFolder, name);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(Path.Combine(source, name), target, true);
                Console.WriteLine("updated " + name);
            }
            Console.WriteLine("{0} updated to {1}", args[0], args[1]);
            return 0;
        }
    }
}
