/*
 * Four states: disconnected, connecting, connected, and an operation in progress.
 */
namespace EodPgm {
    public enum FormState {
        Disconnected,
        Connecting,
        Connected,
        OperationInProgress,
    };
}
