// Stand-in for the PlayStation Mobile host: Sce.PlayStation.HighLevel.UI. Nothing is drawn and no
// touch reaches a widget; widgets keep the values set on them, setting Checked, SelectedIndex or
// Text raises the matching event at once, and a test can raise any widget's event with Raise*.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.HighLevel.UI
{
    [Flags]
    public enum Anchors
    {
        None = 0,
        Top = 1 << 0,
        Bottom = 1 << 1,
        Height = 1 << 2,
        Left = 1 << 3,
        Right = 1 << 4,
        Width = 1 << 5
    }

    public enum LayoutOrientation
    {
        Horizontal,
        Portrait
    }

    public enum LineBreak
    {
        Character
    }

    public enum TextTrimming
    {
        None
    }

    public enum ButtonStyle
    {
        Default,
        Custom
    }

    public struct UIColor
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public UIColor(float r, float g, float b, float a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public class UIFont
    {
        public int Size { get; private set; }
        public FontStyle Style { get; private set; }

        /// <summary>
        /// The alias is dropped and no font is loaded; only the size and style are kept for reading
        /// back.
        /// </summary>
        public UIFont(FontAlias alias, int size, FontStyle style)
        {
            Size = size;
            Style = style;
        }
    }

    /// <summary>Loads nothing: the image file is not needed headless.</summary>
    public class ImageAsset
    {
        public string Filename { get; private set; }

        public ImageAsset(string filename)
        {
            Filename = filename;
        }
    }

    public struct NinePatchMargin
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public NinePatchMargin(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public class CustomButtonImageSettings
    {
        public ImageAsset BackgroundNormalImage { get; set; }
        public ImageAsset BackgroundPressedImage { get; set; }
        public ImageAsset BackgroundDisabledImage { get; set; }
        public NinePatchMargin BackgroundNinePatchMargin { get; set; }
    }

    public class TouchEventArgs : EventArgs
    {
    }

    public class PopupSelectionChangedEventArgs : EventArgs
    {
        public int NewIndex { get; private set; }

        public PopupSelectionChangedEventArgs(int newIndex)
        {
            NewIndex = newIndex;
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public string NewText { get; private set; }

        public TextChangedEventArgs(string newText)
        {
            NewText = newText;
        }
    }

    public class Widget
    {
        readonly List<Widget> mChildren = new List<Widget>();

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public Anchors Anchors { get; set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float Width { get; private set; }
        public float Height { get; private set; }
        public IEnumerable<Widget> Children { get { return mChildren; } }

        /// <summary>
        /// Position and size are only stored; nothing lays out children, so Anchors set on a widget
        /// never moves or resizes it here.
        /// </summary>
        public void SetPosition(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void SetSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public void AddChildLast(Widget child)
        {
            mChildren.Add(child);
        }
    }

    public class RootWidget : Widget
    {
    }

    public class Panel : Widget
    {
        public UIColor BackgroundColor { get; set; }
        public bool Clip { get; set; }
    }

    public class Label : Widget
    {
        public string Text { get; set; } = "";
        public UIColor TextColor { get; set; }
        public UIFont Font { get; set; }
        public LineBreak LineBreak { get; set; }
    }

    public class Button : Widget
    {
        public string Text { get; set; } = "";
        public UIColor TextColor { get; set; }
        public UIFont TextFont { get; set; }
        public ButtonStyle Style { get; set; }
        public CustomButtonImageSettings CustomImage { get; set; }

        public event EventHandler<TouchEventArgs> ButtonAction;

        /// <summary>Stand-in only: acts as a tap on the button.</summary>
        public void RaiseButtonAction()
        {
            ButtonAction?.Invoke(this, new TouchEventArgs());
        }
    }

    public class CheckBox : Widget
    {
        bool mChecked;

        public event EventHandler<TouchEventArgs> CheckedChanged;

        public bool Checked
        {
            get { return mChecked; }
            set
            {
                if (mChecked != value)
                {
                    mChecked = value;
                    RaiseCheckedChanged();
                }
            }
        }

        /// <summary>Raises CheckedChanged for the current value (a test sets Checked, or calls this).</summary>
        public void RaiseCheckedChanged()
        {
            CheckedChanged?.Invoke(this, new TouchEventArgs());
        }
    }

    public class EditableText : Widget
    {
        string mText = "";

        public UIColor TextColor { get; set; }
        public UIFont Font { get; set; }
        public LineBreak LineBreak { get; set; }
        public TextTrimming TextTrimming { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return mText; }
            set
            {
                if (mText != value)
                {
                    mText = value;
                    RaiseTextChanged();
                }
            }
        }

        /// <summary>Raises TextChanged for the current text (a test sets Text, or calls this).</summary>
        public void RaiseTextChanged()
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(mText));
        }
    }

    public class PopupListItemCollection : List<string>
    {
    }

    public class PopupList : Widget
    {
        int mSelectedIndex;

        public string ListTitle { get; set; }
        public PopupListItemCollection ListItems { get; private set; } = new PopupListItemCollection();
        public UIColor TextColor { get; set; }
        public UIFont Font { get; set; }
        public TextTrimming TextTrimming { get; set; }
        public UIColor ListItemTextColor { get; set; }
        public UIFont ListItemFont { get; set; }
        public UIColor ListTitleTextColor { get; set; }
        public UIFont ListTitleFont { get; set; }

        public event EventHandler<PopupSelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return mSelectedIndex; }
            set
            {
                if (mSelectedIndex != value)
                {
                    mSelectedIndex = value;
                    RaiseSelectionChanged();
                }
            }
        }

        /// <summary>Raises SelectionChanged for the current index (a test sets SelectedIndex, or calls this).</summary>
        public void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new PopupSelectionChangedEventArgs(mSelectedIndex));
        }
    }

    public class Scene
    {
        public RootWidget RootWidget { get; private set; } = new RootWidget();
        public float DesignWidth { get; set; }
        public float DesignHeight { get; set; }
    }

    /// <summary>Draws and dispatches nothing; it only remembers the scene that was set.</summary>
    public static class UISystem
    {
        public static Scene CurrentScene { get; private set; }

        /// <summary>
        /// The context is ignored, so nothing needs this call first: SetScene, Update and Render
        /// behave the same with or without it.
        /// </summary>
        public static void Initialize(GraphicsContext graphics) { }
        public static void Update(List<TouchData> touchDataList) { }
        public static void Render() { }

        public static void SetScene(Scene scene)
        {
            CurrentScene = scene;
        }

        /// <summary>
        /// Only forgets the current scene; no widget or resource is released, and SetScene may be
        /// called again afterwards.
        /// </summary>
        public static void Terminate()
        {
            CurrentScene = null;
        }
    }
}
