namespace Core
{
    /// <summary>
    /// A message from a device: its bytes and the address it came from.
    /// </summary>
    public class BaseMessage
    {
        protected byte[] data;
        protected IAddres address;

        public byte[] Data
        {
            get => data;
            set => data = value;
        }

        public IAddres Address
        {
            get => address;
            set => address = value;
        }

        public int Length { get; set; }
    }
}
