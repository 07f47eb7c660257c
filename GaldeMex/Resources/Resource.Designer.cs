// Stand-in for the generated Android resource ids.
namespace GaldeMex
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int start_page = 0x7f030000;
        }
    }
}
