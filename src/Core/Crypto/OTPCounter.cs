/*
 * Holds a 64-bit unsigned counter and converts it to and from an 8-byte big-endian array, so it
 * can be built or set from either form.
 */
using System;

namespace Core.Crypto {
    public class OTPCounter {
        public const int NB_BYTES_COUNTER = 8; // 64-bit
        private UInt64 counter;

        public OTPCounter() {
            this.counter = 0;
        }

        public OTPCounter(UInt64 val) {
            this.counter = val;
        }

        public OTPCounter(byte[] val) {
            this.Array = val;
        }

        public byte[] Array {
            get {
                byte[] arrayCounter = new byte[NB_BYTES_COUNTER];
                for (var i = 0; i < NB_BYTES_COUNTER; ++i) {
                    // Index 0 takes the highest byte (a shift of 56 bits), so counter 258 gives
                    // six zero bytes followed by 0x01 and 0x02.
                    arrayCounter[i] = (byte)((this.counter >> ((NB_BYTES_COUNTER - 1 - i) * 8)) & 0xff);
                }
                return arrayCounter;
            }

            set {
                // Reads only the first 8 bytes: a shorter array makes the indexing throw, and
                // extra bytes are ignored.
                byte[] arrayCounter = value;
                this.counter = 0;
                for (var i = 0; i < NB_BYTES_COUNTER; ++i) {
                    this.counter += ((ulong)(arrayCounter[i]) << ((NB_BYTES_COUNTER - 1 - i) * 8));
                }
            }
        }

        public UInt64 Ulong {
            get {
                return this.counter;
            }

            set {
                this.counter = value;
            }
        }
    }
}
