/*
 * Lists where data may be taken from; Auto, declared first, is the zero default.
 */
namespace Core.FE.Enums {
    public enum DataSource {
        Auto,

        Local,

        Remote,

        Async
    }
}
