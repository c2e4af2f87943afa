/*
 * Extension methods that count the digits before and after the decimal point of a number. All of
 * them go through GetLength, which formats the value with the invariant culture and splits the
 * text on '.'.
 */
using System;
using System.Runtime.CompilerServices;

public static class Numeric
{
    /// <summary>
    /// 傳回整數部分位數
    /// </summary>
    public static int IntegerLength(this int obj)
    {
        int integerLength, decimalLength;
        Numeric.GetLength(obj, out integerLength, out decimalLength);
        return integerLength;
    }

    /// <summary>
    /// 傳回整數部分位數
    /// </summary>
    public static int IntegerLength(this decimal obj)
    {
        int integerLength, decimalLength;
        Numeric.GetLength(obj, out integerLength, out decimalLength);
        return integerLength;
    }

    /// <summary>
    /// 傳回小數部分位數
    /// </summary>
    public static int DecimalLength(this decimal obj)
    {
        int integerLength, decimalLength;
        Numeric.GetLength(obj, out integerLength, out decimalLength);
        return decimalLength;
    }

    /// <summary>
    /// 取得數字的整數和小數的位數
    /// </summary>
    /// <param name="integerLength">整數部分位數</param>
    /// <param name="decimalLength">小數部分位數</param>
    public static void GetLength(object obj, out int integerLength, out int decimalLength)
    {
        // 初始值
        integerLength = 0;
        // -12.345m formats as "-12.345", giving an integer length of 2 (the sign is trimmed) and a
        // decimal length of 3. Decimal keeps trailing zeros, so 1.50m has 2 decimals, and 0 has an
        // integer length of 1.
        decimalLength = 0;
        // 使用小數點分隔
        string[] objs = Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture).Split('.');
        // 取得第一個值長度(整數位數，不含負號)
        integerLength = objs[0].TrimStart('-').Length;
        // 若存在數值取得第二個值長度(小數位數)
        if (objs.Length > 1) decimalLength = objs[1].Length;
    }
}
