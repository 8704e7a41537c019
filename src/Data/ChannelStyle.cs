/*
 * Marks a channel as analog (0) or digital (1).
 */
namespace DormeVex.Data
{
    public enum ChannelStyle
    {
        Analog = 0,
        Digital = 1,
    }
}
