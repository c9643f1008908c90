using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace MetaOCRSet
{
    public partial class MetaOcrSet : Form
    {
        #region Events


        #endregion
    }
}
