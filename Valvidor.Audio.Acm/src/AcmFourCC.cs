/*
 * Holds a four-byte code, copied from an array or built from four bytes, and renders it as four
 * characters with zero bytes shown as dashes; for example, bytes 'a', 'b', 0, 0 give "ab--".
 */
using System;

namespace Valvidor.Audio.Acm
    {
    public class AcmFourCC
        {
        public Byte[] FourCC;
        /// <summary>
        /// Only the first four bytes of data are copied; a shorter array makes Array.Copy throw.
        /// </summary>
        public AcmFourCC(Byte[] data)
            {
            FourCC = new Byte[4];
            Array.Copy(data, FourCC, 4);
            }
        public  override string ToString()
            {
            string res = string.Empty;
            for (int i = 0; i < 4; i++)
                {
                Byte b = FourCC[i];
                if (b == 0)
                    {
                    res = res + '-';
                    }
                else
                    {
                    res = res + (char)FourCC[i];
                    }
                }
            return res;
            }
        public AcmFourCC(Byte b1,
            Byte b2,
            Byte b3,
            Byte b4) : base()
            {
            FourCC = new Byte[4];
            FourCC[0] = b1;
            FourCC[1] = b2;
            FourCC[2] = b3;
            FourCC[3] = b4;
            }
        }
    }
