/*
 * Holds a short domain address for an adapter reached through a COM port and fills the shared
 * domain, subnet and node fields. The two constructors set the domain length differently: one
 * derives it from the array and turns an all-0xff domain into length zero, the other takes the
 * length as given.
 */
namespace BaseAdapter.Address {
    ///<summary>
    ///Короткий доменный адрес адаптера, работающего через COM-порт
    ///</summary>
    public class ComAddress : Core.IAddres {
        public ComAddress() {
        }

        /// <summary>
        /// Адрес адаптера в шлюзе
        /// </summary>
        public ComAddress(byte[] domain, byte subnet, byte node) {
            var dLen = domain.Length;
            // This stays true for an empty array, so a zero-length domain also ends with length
            // zero.
            var is0Xff = true;
            // Bytes are copied only when the array holds at most six of them, but the length below
            // is still taken from the array.
            if (dLen <= 6) {
                for (var i = 0; i < domain.Length; i++) {
                    domenID[i] = domain[i];
                    if (domain[i] != 0xff) {
                        is0Xff = false;
                    }
                }
            }
            domenLenght = dLen;
            if (is0Xff) {
                domenLenght = 0;
            }
            // The short domain address is always the first domain byte.
            shortDomenAddres = domenID[0];
            segmentAddres = subnet;
            nodeAddres = node;
        }

        /// <summary>
        /// Адрес адаптера в лог. сегменте
        /// </summary>
        public ComAddress(byte[] domain, byte len, byte subnet, byte node) {
            if (len <= 6) {
                for (var i = 0; i < domain.Length; i++) {
                    domenID[i] = domain[i];
                }
            }
            domenLenght = len;
            shortDomenAddres = domenID[0];
            segmentAddres = subnet;
            nodeAddres = node;
        }

        public byte[] GetDomain() {
            return domenID;
        }

        public override string Type()  {
            return "Com";
        }
    }

}
