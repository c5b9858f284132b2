/*
 * Lists the media sources, gallery or camera, each described by its own name.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace Core.FE.Enums {
    public enum MediaType {
        [UsedImplicitly]
        [Description(nameof(Gallery))]
        Gallery,

        [UsedImplicitly]
        [Description(nameof(Camera))]
        Camera
    }
}
