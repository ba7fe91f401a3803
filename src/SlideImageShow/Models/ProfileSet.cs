/*
 * Named set that refers to profiles by their names, not by objects.
 */
using System.Collections.Generic;

namespace SlideImageShow.Models
{
    public class ProfileSet
    {
        public string Name { get; set; } = "Neues Set";
        public List<string> ProfileNames { get; set; } = new();
    }
}
