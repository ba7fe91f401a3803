/*
 * Named group of transitions, listed by name as strings rather than as TransitionType values.
 */
using System.Collections.Generic;

namespace SlideImageShow.Models
{
    public class EffectGroup
    {
        public string Name { get; set; } = "Neue Gruppe";
        public List<string> TransitionNames { get; set; } = new();
    }
}
