/*
 * Climbs the Xamarin.Forms Parent chain of a visual element. It uses that walk to sum layout
 * positions, find the flow direction actually in effect, find the element that sets that
 * direction, and list the element's ancestors. The first three stop at the first ancestor that is
 * not a VisualElement, while GetAllParents yields every ancestor up to the root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Core.FE.XAM.Extensions
{
    public static class VisualElementExtensions
    {
        /// <summary>
        /// Adds each VisualElement ancestor's X and Y to the view's own; for example, a view at
        /// (10, 5) in a layout at (20, 30) on a page at (0, 0) gives (30, 35). Translation values
        /// are not read.
        /// </summary>
        public static (double X, double Y) GetScreenCoordinates([DisallowNull] this VisualElement view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            (double X, double Y) result = (view.X, view.Y);
            // A view placed directly under the Application has no layout parents, so its own
            // coordinates are returned.
            if (view.Parent is Application)
            {
                return result;
            }

            Element currentParent = view.Parent;
            // The walk ends at a null parent or at the first parent that is not a VisualElement.
            while (currentParent is VisualElement visualElement)
            {
                result.X += visualElement.X;
                result.Y += visualElement.Y;
                currentParent = visualElement.Parent is Application ? null : visualElement.Parent;
            }

            return result;
        }

        /// <summary>
        /// Climbs while FlowDirection is MatchParent and returns the first explicit value; for
        /// example, a MatchParent label inside a RightToLeft stack gives RightToLeft. A null input,
        /// a null parent or a non-VisualElement ancestor gives MatchParent.
        /// </summary>
        public static FlowDirection GetAppliedFlowDirection([AllowNull] this VisualElement visualElement)
        {
            FlowDirection appliedFlowDirection = FlowDirection.MatchParent;

            Element currentElement = visualElement;
            while (currentElement != null)
            {
                if (currentElement is VisualElement innerVisualElement)
                {
                    if (innerVisualElement.FlowDirection == FlowDirection.MatchParent)
                    {
                        currentElement = innerVisualElement.Parent;
                    }
                    else
                    {
                        appliedFlowDirection = innerVisualElement.FlowDirection;
                        break;
                    }
                }
                else
                {
                    return appliedFlowDirection;
                }
            }

            return appliedFlowDirection;
        }

        /// <summary>
        /// Uses the same walk as GetAppliedFlowDirection but returns the element whose explicit
        /// FlowDirection decides the result, or null if none is found.
        /// </summary>
        [return: MaybeNull]
        public static VisualElement GetNonMatchParentFlowDirectionVisualElement([AllowNull] this VisualElement visualElement)
        {
            Element currentElement = visualElement;
            while (currentElement != null)
            {
                if (currentElement is VisualElement innerVisualElement)
                {
                    if (innerVisualElement.FlowDirection == FlowDirection.MatchParent)
                    {
                        currentElement = innerVisualElement.Parent;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    return default;
                }
            }

            // After a break this is the deciding VisualElement; if the walk ran off the chain, it
            // is null.
            return currentElement as VisualElement;
        }

        /// <summary>
        /// Lazily yields ancestors nearest first, excluding the element itself; a null input gives
        /// an empty sequence, and nothing is read until the sequence is enumerated.
        /// </summary>
        [return: NotNull]
        public static IEnumerable<Element> GetAllParents([AllowNull] this VisualElement visualElement)
        {
            if (visualElement == null)
            {
                yield break;
            }

            Element currentParent = visualElement.Parent;

            while (currentParent != null)
            {
                yield return currentParent;

                currentParent = currentParent.Parent;
            }
        }
    }
}
