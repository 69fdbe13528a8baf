/*
 * Plain internal struct holding an ip string, port and version number.
 */
namespace communication
{
    /* communication stuff */
    internal struct ProtocolStuff
    {
        public string ip;
        public int port;
        public int ver;
    }

}
