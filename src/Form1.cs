using System.Windows.Forms;

namespace WFTest
{
    public partial class Form1 : Form
    {
        public Form1(string result)
        {
            InitializeComponent();
            textBox1.Text = result;
        }
    }
}
