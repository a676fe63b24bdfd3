/*
 * Stand-in for the Unix crypt library that SecureDir uses: the traditional DES crypt(3) that
 * Apache accepts in .htpasswd, written from the algorithm. The password's first 8 characters key
 * 25 DES encryptions of a zero block, the salt swaps bits of the E expansion, and the result is
 * the salt followed by 11 characters of 6 bits each.
 */
using System;

namespace DigiWar.Security.Cryptography
{
    public class UnixCrypt
    {
        private static readonly int[] PC1 = {
            57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18, 10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36,
            63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22, 14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4 };
        private static readonly int[] PC2 = {
            14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10, 23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2,
            41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48, 44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32 };
        private static readonly int[] Shifts = { 1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };
        private static readonly int[] IP = {
            58, 50, 42, 34, 26, 18, 10, 2, 60, 52, 44, 36, 28, 20, 12, 4, 62, 54, 46, 38, 30, 22, 14, 6, 64, 56, 48, 40, 32, 24, 16, 8,
            57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35, 27, 19, 11, 3, 61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31, 23, 15, 7 };
        private static readonly int[] E = {
            32, 1, 2, 3, 4, 5, 4, 5, 6, 7, 8, 9, 8, 9, 10, 11, 12, 13, 12, 13, 14, 15, 16, 17,
            16, 17, 18, 19, 20, 21, 20, 21, 22, 23, 24, 25, 24, 25, 26, 27, 28, 29, 28, 29, 30, 31, 32, 1 };
        private static readonly int[] P = {
            16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10, 2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25 };
        private static readonly int[][] S = {
            new int[] { 14, 4, 13, 1, 2, 15, 11, 8, 3, 10, 6, 12, 5, 9, 0, 7, 0, 15, 7, 4, 14, 2, 13, 1, 10, 6, 12, 11, 9, 5, 3, 8,
                        4, 1, 14, 8, 13, 6, 2, 11, 15, 12, 9, 7, 3, 10, 5, 0, 15, 12, 8, 2, 4, 9, 1, 7, 5, 11, 3, 14, 10, 0, 6, 13 },
            new int[] { 15, 1, 8, 14, 6, 11, 3, 4, 9, 7, 2, 13, 12, 0, 5, 10, 3, 13, 4, 7, 15, 2, 8, 14, 12, 0, 1, 10, 6, 9, 11, 5,
                        0, 14, 7, 11, 10, 4, 13, 1, 5, 8, 12, 6, 9, 3, 2, 15, 13, 8, 10, 1, 3, 15, 4, 2, 11, 6, 7, 12, 0, 5, 14, 9 },
            new int[] { 10, 0, 9, 14, 6, 3, 15, 5, 1, 13, 12, 7, 11, 4, 2, 8, 13, 7, 0, 9, 3, 4, 6, 10, 2, 8, 5, 14, 12, 11, 15, 1,
                        13, 6, 4, 9, 8, 15, 3, 0, 11, 1, 2, 12, 5, 10, 14, 7, 1, 10, 13, 0, 6, 9, 8, 7, 4, 15, 14, 3, 11, 5, 2, 12 },
            new int[] { 7, 13, 14, 3, 0, 6, 9, 10, 1, 2, 8, 5, 11, 12, 4, 15, 13, 8, 11, 5, 6, 15, 0, 3, 4, 7, 2, 12, 1, 10, 14, 9,
                        10, 6, 9, 0, 12, 11, 7, 13, 15, 1, 3, 14, 5, 2, 8, 4, 3, 15, 0, 6, 10, 1, 13, 8, 9, 4, 5, 11, 12, 7, 2, 14 },
            new int[] { 2, 12, 4, 1, 7, 10, 11, 6, 8, 5, 3, 15, 13, 0, 14, 9, 14, 11, 2, 12, 4, 7, 13, 1, 5, 0, 15, 10, 3, 9, 8, 6,
                        4, 2, 1, 11, 10, 13, 7, 8, 15, 9, 12, 5, 6, 3, 0, 14, 11, 8, 12, 7, 1, 14, 2, 13, 6, 15, 0, 9, 10, 4, 5, 3 },
            new int[] { 12, 1, 10, 15, 9, 2, 6, 8, 0, 13, 3, 4, 14, 7, 5, 11, 10, 15, 4, 2, 7, 12, 9, 5, 6, 1, 13, 14, 0, 11, 3, 8,
                        9, 14, 15, 5, 2, 8, 12, 3, 7, 0, 4, 10, 1, 13, 11, 6, 4, 3, 2, 12, 9, 5, 15, 10, 11, 14, 1, 7, 6, 0, 8, 13 },
            new int[] { 4, 11, 2, 14, 15, 0, 8, 13, 3, 12, 9, 7, 5, 10, 6, 1, 13, 0, 11, 7, 4, 9, 1, 10, 14, 3, 5, 12, 2, 15, 8, 6,
                        1, 4, 11, 13, 12, 3, 7, 14, 10, 15, 6, 8, 0, 5, 9, 2, 6, 11, 13, 8, 1, 4, 10, 7, 9, 5, 0, 15, 14, 2, 3, 12 },
            new int[] { 13, 2, 8, 4, 6, 15, 11, 1, 10, 9, 3, 14, 5, 0, 12, 7, 1, 15, 13, 8, 10, 3, 7, 4, 12, 5, 6, 11, 0, 14, 9, 2,
                        7, 11, 4, 1, 9, 12, 14, 2, 0, 6, 10, 13, 15, 3, 5, 8, 2, 1, 14, 7, 4, 10, 8, 13, 15, 12, 9, 0, 3, 5, 6, 11 } };

        /// <summary>
        /// The 13 character crypt of the password: the salt's first two characters, padded with
        /// '.', then the hash. Any salt and password are taken.
        /// </summary>
        public static string Crypt(string salt, string password)
        {
            salt = (salt + "..").Substring(0, 2);

            int[] key = new int[64];
            for (int i = 0; i < 8 && i < password.Length; i++)
                for (int j = 0; j < 7; j++)
                    key[8 * i + j] = (password[i] >> (6 - j)) & 1;
            int[] cd = Permute(key, PC1);
            int[][] subkeys = new int[16][];
            for (int round = 0; round < 16; round++)
            {
                for (int n = 0; n < Shifts[round]; n++)
                {
                    int c0 = cd[0], d0 = cd[28];
                    Array.Copy(cd, 1, cd, 0, 55);
                    cd[27] = c0;
                    cd[55] = d0;
                }
                subkeys[round] = Permute(cd, PC2);
            }

            // Each set bit of the salt's 12 bits swaps two outputs of the E expansion.
            int[] e = (int[])E.Clone();
            for (int i = 0; i < 2; i++)
            {
                int c = salt[i];
                if (c > 'Z') c -= 6;
                if (c > '9') c -= 7;
                c -= '.';
                for (int j = 0; j < 6; j++)
                {
                    if (((c >> j) & 1) != 0)
                    {
                        int t = e[6 * i + j];
                        e[6 * i + j] = e[6 * i + j + 24];
                        e[6 * i + j + 24] = t;
                    }
                }
            }

            int[] block = new int[64];
            for (int n = 0; n < 25; n++)
                block = Encrypt(block, subkeys, e);

            char[] result = new char[13];
            result[0] = salt[0];
            result[1] = salt[1];
            for (int i = 0; i < 11; i++)
            {
                int c = 0;
                for (int j = 0; j < 6; j++)
                    c = (c << 1) | (6 * i + j < 64 ? block[6 * i + j] : 0);
                c += '.';
                if (c > '9') c += 7;
                if (c > 'Z') c += 6;
                result[i + 2] = (char)c;
            }
            return new string(result);
        }

        private static int[] Permute(int[] bits, int[] table)
        {
            int[] result = new int[table.Length];
            for (int i = 0; i < table.Length; i++)
                result[i] = bits[table[i] - 1];
            return result;
        }

        private static int[] Encrypt(int[] block, int[][] subkeys, int[] e)
        {
            int[] lr = Permute(block, IP);
            int[] l = new int[32], r = new int[32];
            Array.Copy(lr, 0, l, 0, 32);
            Array.Copy(lr, 32, r, 0, 32);
            for (int round = 0; round < 16; round++)
            {
                int[] er = Permute(r, e);
                int[] f = new int[32];
                for (int k = 0; k < 8; k++)
                {
                    int[] b = new int[6];
                    for (int j = 0; j < 6; j++)
                        b[j] = er[6 * k + j] ^ subkeys[round][6 * k + j];
                    int v = S[k][(b[0] * 2 + b[5]) * 16 + b[1] * 8 + b[2] * 4 + b[3] * 2 + b[4]];
                    for (int j = 0; j < 4; j++)
                        f[4 * k + j] = (v >> (3 - j)) & 1;
                }
                f = Permute(f, P);
                for (int j = 0; j < 32; j++)
                    f[j] ^= l[j];
                l = r;
                r = f;
            }
            // The halves are swapped, then the inverse of IP puts each bit back.
            int[] output = new int[64];
            for (int i = 0; i < 64; i++)
                output[IP[i] - 1] = i < 32 ? r[i] : l[i - 32];
            return output;
        }
    }
}
