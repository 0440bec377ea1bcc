/*
 * Packs the folder named by the first argument and saves it to the file named by the second. It
 * then reads that file back and prints each item's type and file name. Images also get their size
 * and config items their text. Any other argument count prints usage and returns 1.
 */
using System;
using System.Drawing;

namespace UIResourceLibCS{
    /// <summary>
    /// 示例：打包目录，保存，再读回并列出
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono UIResourceLibCS.Example.exe <folder> <pack file>");
                return 1;
            }

            ResourcesRW rw = new ResourcesRW();
            ResourceData res = rw.CreateData(args[0]);
            rw.SaveToFile(args[1], res);
            // The tests show Clear disposes every item, so the packed images are released before
            // the file is read back.
            res.Clear();

            ResourceData loaded = rw.LoadFromFile(args[1]);
            foreach (RescBase node in loaded)
            {
                Console.Write("{0} {1}{2}: ", node.GetType().Name, node.FileName, node.FileExt);
                if (node is RescImage)
                {
                    Size size = ((RescImage)node).Img.Size;
                    Console.WriteLine("{0}x{1}", size.Width, size.Height);
                }
                else if (node is RescConfig)
                {
                    Console.WriteLine();
                    Console.WriteLine(((RescConfig)node).ConfigData);
                }
            }
            loaded.Clear();
            return 0;
        }
    }
}
