// Stand-in for Odin Inspector's ButtonAttribute: the type alone; the host's "call" command stands for the button.
using System;

namespace Sirenix.OdinInspector
{
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string name) { }
    }
}
