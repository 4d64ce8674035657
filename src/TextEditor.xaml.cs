/*
 * A click-to-edit text control that stacks a display box tb over an editable box tbe and shows
 * only one at a time. Focus or a mouse press on tb swaps in tbe, and losing focus swaps back,
 * copying text across only once isEdited records that the user typed something. The font, colour
 * and alignment properties forward to both boxes so the swap looks seamless. tbe's maximum length
 * switches between 24 and 40 depending on whether it holds a CJK character.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PQTimelineTool
{
    /// <summary>
    /// TextEditor.xaml 的交互逻辑
    /// </summary>
    public partial class TextEditor : UserControl
    {
        /// <summary>
        /// Public backing field; writing it directly skips the clearing done by the isEdited
        /// setter.
        /// </summary>
        public bool _isEdited;
        public TextEditor()
        {
            InitializeComponent();

            tb.GotFocus += new RoutedEventHandler(tb_GotFocus);
            tbe.LostFocus += new RoutedEventHandler(tbe_LostFocus);

            this.Loaded += new RoutedEventHandler(TextEditor_Loaded);
        }

        void TextEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if(this.HorizontalAlignment == HorizontalAlignment.Center)
            {
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tbe.HorizontalAlignment = HorizontalAlignment.Center;
            }
            // Both inner boxes take the control's own size so they overlap exactly.
            tb.Width = this.Width;
            tbe.Width = this.Width;

            tb.Height = this.Height;
            tbe.Height = this.Height;

            tb.TextAlignment = TextAlignment;
            tbe.TextAlignment = TextAlignment;

            // Hooked only after loading, so text assigned before the control loads does not mark
            // it edited.
            tbe.TextChanged += new TextChangedEventHandler(tbe_TextChanged);
        }

        void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            tb.Visibility = Visibility.Hidden;
            tbe.Visibility = Visibility.Visible;
            if (isEdited)
            {
                tbe.Text = tb.Text;
            }
            else
            {
                // An unedited control opens an empty editor instead of copying tb's text into it.
                tbe.Text = string.Empty;
            }
        }

        void tbe_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the text never resets isEdited; only a non-empty change sets it.
            if (tbe.Text != string.Empty)
            {
                isEdited = true;
            }
        }

        void tbe_LostFocus(object sender, RoutedEventArgs e)
        {
            tbe.Visibility = Visibility.Hidden;
            tb.Visibility = Visibility.Visible;
            // If nothing was typed, tb keeps showing the text it already had.
            if (isEdited)
            {
                tb.Text = tbe.Text;
            }
        }

        public bool isEdited
        {
            get { return _isEdited; }
            set 
            { 
                _isEdited = value;
                // Resetting to false also empties the editor, so the next edit starts blank.
                if (!_isEdited) tbe.Text = string.Empty;
            }
        }

        public TextAlignment TextAlignment
        {
            get { return this.tb.TextAlignment; }
            set 
            {
                this.tb.TextAlignment = value;
                this.tbe.TextAlignment = value;
            }
        }

        public int MaxLength
        {
            get { return tbe.MaxLength; }
            set { tbe.MaxLength = value; }
        }

        public double FontSize
        {
            get { return tb.FontSize; }
            set 
            { 
                tb.FontSize = value;
                tbe.FontSize = value;
            }
        }

        public FontFamily FontFamily
        {
            get { return tb.FontFamily; }
            set 
            { 
                tb.FontFamily = value;
                tbe.FontFamily = value;
            }
        }

        public Brush Foreground
        {
            get { return tb.Foreground; }
            set 
            {
                tb.Foreground = value;
                tbe.Foreground = value;
            }
        }

        public string Text
        {
            // Reads the editor box; the setter writes both, and a non-empty value set after
            // loading marks the control edited through tbe_TextChanged.
            get { return tbe.Text; }
            set 
            { 
                tb.Text = value;
                tbe.Text = value;
            }
        }

        private void tb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            tb.Visibility = Visibility.Hidden;
            tbe.Visibility = Visibility.Visible;
            tbe.Focus();
            if (isEdited)
            {
                tbe.Text = tb.Text;
            }
            else
            {
                tbe.Text = string.Empty;
            }

            // Marks the press handled so it does not travel further up the element tree.
            e.Handled = true;
        }

        /// <summary>
        /// For example, with MaxLength 24, typing one CJK character raises it to 40; when none
        /// remain it drops back to 24. Any other MaxLength is left unchanged.
        /// </summary>
        private void tbe_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            bool iscontainChL = false;
            for (int i = 0; i < this.tbe.Text.Length; i++)
            {
  
                if (TextEditor.IsChineseLetter(tbe.Text, i))
                {
                    if (this.MaxLength == 24) this.MaxLength = 40;
                    iscontainChL = true;
                    break;
                }
            }
            if (iscontainChL == false)
            {
                if (this.MaxLength == 40) this.MaxLength = 24;
            }
        }

        /// <summary>
        /// Encodes the character at index as UTF-16 little-endian and rebuilds its code unit from
        /// the two bytes. For example, U+4E2D gives bytes 0x2D and 0x4E, so 45 + 78 × 256 = 20013,
        /// inside 19968–40869. An empty input returns false, and index must lie within the string.
        /// </summary>
        public static bool IsChineseLetter(string input, int index)
        {
            int code = 0;
            int chfrom = Convert.ToInt32("4e00", 16);    //范围（0x4e00～0x9fa5）转换成int（chfrom～chend）
            int chend = Convert.ToInt32("9fa5", 16);

            if (input != "")
            {
                Encoding unicode = Encoding.GetEncoding("Unicode");

                byte[] array = unicode.GetBytes(input.Substring(index, 1));//取出指定位置的字符并转换为字节数组

                code = Convert.ToInt32(array[0]) + Convert.ToInt32(array[1]) * 256;//计算该字符的Unicode编码

                if (code >= chfrom && code <= chend)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }
}
