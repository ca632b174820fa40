/*
 * Holds the fixed TCP and UDP ports and the multicast group address and port.
 */
namespace SpeakerManager.Services;

public class Net
{
    public static int TCPPort { get; } = 8901;

    public static int UDPPort { get; } = 8900;

    public static int MultiPort => 8900;

    public static string MultiIP => "235.0.1.128";

}
