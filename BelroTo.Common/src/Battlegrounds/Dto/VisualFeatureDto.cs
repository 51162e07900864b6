/*
 * Wraps a single visual feature name as a string.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class VisualFeatureDto
    {
        public String Feature { get; set; }
    }
}
