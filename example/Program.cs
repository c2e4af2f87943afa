/*
 * Runs a console example that passes its three arguments, a date, an ID number and a text, to
 * BaseClass helpers and prints each result on a labeled line: two date forms, the weekday, the ID
 * check, the byte count, the full-width and simplified text and the MD5 hash. With fewer than
 * three arguments it prints the usage line and stops.
 */
using System;
using BaseClass;

namespace Example
{
    /// <summary>
    /// 範例：example 日期 身分證字號 文字
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Example <date: 1130105 or 20240105> <ID number> <text>");
                return;
            }
            Console.WriteLine("AD date:    " + BaseClass.Convert.ConvAdDate(args[0]));
            Console.WriteLine("ROC date:   " + BaseClass.Convert.ConvRocDate(args[0]));
            Console.WriteLine("weekday:    " + BaseClass.Convert.ConvWeek(args[0], "2"));
            Console.WriteLine("ID valid:   " + Validator.CheckRocID(args[1]));
            Console.WriteLine("text bytes: " + Text.StrLength(args[2]));
            Console.WriteLine("full width: " + Text.StrTo2Char(args[2]));
            Console.WriteLine("simplified: " + Text.Big5ToGb(args[2]));
            Console.WriteLine("MD5:        " + Text.Encryption.MD5Encode(args[2]));
        }
    }
}
