/*
 * Holds CD-Text data as a raw byte array that grows as blocks are appended and prints as
 * space-separated hex.
 */
using System;


using System.Text;



namespace Valvidor.Burner {
    [Serializable]

    public class CDTextDataBinary : CDTextData {

        byte[] m_data;



        /// <summary>
        /// Copies the given bytes into a new array, so later changes to the caller's array do not
        /// show up here; a null array throws NullReferenceException.
        /// </summary>
        public CDTextDataBinary(byte[] data) {

            m_data = new byte[data.GetLength(0)];

            Array.Copy(data, m_data, data.GetLength(0));

        }



        public CDTextDataBinary() {

            m_data = new byte[0];

        }



        /// <summary>
        /// Writes two uppercase hex digits per byte with single spaces between, so {0x01, 0xAB}
        /// gives "01 AB" and no data gives an empty string.
        /// </summary>
        public override string ToString() {

            StringBuilder sb = new StringBuilder();

            bool first = true;

            foreach (byte b in m_data) {

                if (!first)

                    sb.Append(' ');

                sb.Append(b.ToString("X2"));

                first = false;

            }

            return sb.ToString();

        }



        /// <summary>
        /// Grows the array by the new block's length and copies the block after the existing bytes,
        /// so 3 bytes plus 2 gives 5.
        /// </summary>
        public override void AddData(byte pos, byte[] data) {

            int oldSize = m_data.GetLength(0);

            Array.Resize(ref m_data, oldSize + data.GetLength(0));

            Array.Copy(data, 0, m_data, oldSize, data.GetLength(0));

        }



        /// <summary>
        /// Returns the internal array itself rather than a copy.
        /// </summary>
        public override byte[] Data {

            get {

                return m_data;

            }

        }



        public byte this[int index] {

            get {

                return m_data[index];

            }

        }



        public override int DataLength {

            get {

                return m_data.GetLength(0);

            }

        }

    }

}
