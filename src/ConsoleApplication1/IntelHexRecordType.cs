/*
 * Names six Intel HEX record kinds, valued 0 to 5 in order.
 */
namespace ConsoleApplication1 {
    public enum IntelHexRecordType {
        Data,
        EOF,
        ExtendedSegmentAddress,
        StartSegmentAddress,
        ExtededLinearAddress,
        StartLinearAddress,
    }
}
