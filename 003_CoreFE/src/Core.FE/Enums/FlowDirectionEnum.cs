/*
 * Lists the text flow directions. Each member carries a Description equal to its member name.
 */
using System.ComponentModel;
using JetBrains.Annotations;

namespace Core.FE.Enums {
    public enum FlowDirectionEnum {
        [UsedImplicitly]
        [Description(nameof(LeftToRight))]
        LeftToRight,

        [UsedImplicitly]
        [Description(nameof(RightToLeft))]
        RightToLeft
    }
}
