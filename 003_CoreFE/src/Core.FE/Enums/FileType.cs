/*
 * Lists the kinds of file. Each member carries a Description equal to its own name, so reading the
 * Description gives back the member name.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace Core.FE.Enums {
    public enum FileType {
        [UsedImplicitly]
        [Description(nameof(Document))]
        Document,

        [UsedImplicitly]
        [Description(nameof(Image))]
        Image,

        [UsedImplicitly]
        [Description(nameof(Video))]
        Video
    }
}
