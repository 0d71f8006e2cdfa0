/*
 * Holds one process-wide, writable SFTP port number that starts at 22.
 */
namespace Tamir.SharpSsh
{
    public class portSet
    {
        public static int sftpPort = 22;

        public portSet()
        {

        }
    }
}
