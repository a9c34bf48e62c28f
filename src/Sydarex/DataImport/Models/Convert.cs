/*
 * Turns raw numeric fields from data files into values: packed-digit dates become DateTime, and
 * four-byte Microsoft Binary Format singles are repacked as IEEE singles.
 */
using System;

namespace Sydarex.DataImport.Models
{
public static class Convert
{
    public static DateTime CYYMMDDToDate(
        int x)
    {
        // A leading century digit of 0 gives 19xx and 1 gives 20xx; for example, 1230115 becomes
        // 20230115.
        return YYYYMMDDToDate(19000000 + x);
    }

    /// <summary>
    /// A blank or zero field gives DateTime.MinValue, the value that stands for no date.
    /// </summary>
    public static DateTime MbfToDate(
        byte[] xs,
        int k)
    {
        var x = (int) MbfToFloat(xs, k);

        return (x == 0) ? DateTime.MinValue : CYYMMDDToDate(x);
    }

    public static float MbfToFloat(
        byte[] xs,
        int k)
    {
        var b0 = xs[k + 3];

        // Exponents below 3 would underflow after the bias shift of 2, so they read as zero.
        if (b0 < 3)
            return 0;

        int b = (b0 - 2);
        var b1 = xs[k + 2];

        return BitConverter.ToSingle(new byte[]
                {
                    xs[k],
                    xs[k + 1],
                    (byte) ((b << 7) | (b1 & 127)),
                    (byte) ((b1 & 128) | (b >> 1))
                }, 0);
    }

    public static DateTime YYYYMMDDToDate(
        int
        x)
    {
        int y = (x / 10000);
        int m = ((x - y * 10000) / 100);
        int d = (x - y * 10000 - m * 100);

        // A month or day out of range makes the DateTime constructor throw.
        return new DateTime(y, m, d);
    }
}
}
