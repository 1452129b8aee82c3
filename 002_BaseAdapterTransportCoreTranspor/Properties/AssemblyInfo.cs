using System.Runtime.CompilerServices;

// The tests reach the internal channels (UsbWrapper, HidDeviceTransport).
[assembly: InternalsVisibleTo( "Tests" )]
