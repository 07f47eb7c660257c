/*
 * Subclasses the Xamarin.Forms Switch and adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace GaldeMex.GraphicTemplates
{
    public class SquidSwitch : Switch
    {
        public SquidSwitch()
        {
        }
    }
}
