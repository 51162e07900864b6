/*
 * Carries the name of one completed tutorial.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class CompletedTutorialDto
    {
        public String TutorialName { get; set; }
    }
}
