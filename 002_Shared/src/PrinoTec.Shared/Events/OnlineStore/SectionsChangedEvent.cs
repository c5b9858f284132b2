/*
 * Event arguments holding the section lists from before and after a reload; either list may be
 * null.
 */
using System;
using PrinoTec.Shared.Models.OnlineStore;

namespace PrinoTec.Shared.Events.OnlineStore;

public sealed class SectionsChangedEvent : EventArgs
{
    public SectionsChangedEvent(SectionDto[]? oldSections, SectionDto[]? newSections)
    {
        OldSections = oldSections;
        NewSections = newSections;
    }

    public SectionDto[]? OldSections { get; }
    public SectionDto[]? NewSections { get; }
}
