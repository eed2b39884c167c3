/*
 * A menu entry: a title, an icon, and a Type to open (a type, not an instance).
 */
using System;

namespace mPass.Models
{
    public class DashboardMenuItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
