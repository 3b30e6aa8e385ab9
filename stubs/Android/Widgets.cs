// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// Android.Widget text, button, image and layout widgets, pickers, tabs, toasts; Android.Webkit is in Misc.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget;

public class TextView : View
{
    string _text = "";
    IInputFilter[] _filters = new IInputFilter[0];
    public TextView(Context context) : this(context, null) { }
    public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
    public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
    {
        if (!(attrs is XmlAttributeSet x)) return;
        if (x.Get("inputType") is string it) InputType = ResTable.ParseInputType(it);
        if (x.Get("password") == "true") TransformationMethod = Android.Text.Method.PasswordTransformationMethod.Instance;
        if (x.Get("maxLength") is string ml && int.TryParse(ml, out var max)) _filters = new IInputFilter[] { new InputFilterLengthFilter(max) };
        if (x.Get("hint") is string h) Hint = ResTable.ResolveText(h);
        if (x.Get("text") is string t) _text = ResTable.ResolveText(t);
    }
    protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public virtual string Text { get => _text; set => SetTextCore(value ?? ""); }
    public Java.Lang.ICharSequence TextFormatted { get => new TextBuffer(_text); set => Text = value?.ToString(); }
    /// <summary>
    /// The buffer type is ignored in this stub, unlike Android, which uses it to choose whether the
    /// stored text is a plain, spannable or editable buffer.
    /// </summary>
    public void SetText(string text, BufferType type) => Text = text;
    public void SetText(Java.Lang.ICharSequence text, BufferType type) => Text = text?.ToString();
    public void SetText(int resid) => Text = ResTable.String(resid);
    public void Append(string text) => Replace(_text.Length, _text.Length, text ?? "", false);
    public virtual string Hint { get; set; }
    public virtual string Error { get; set; }
    public virtual InputTypes InputType { get; set; }
    public Android.Text.Method.ITransformationMethod TransformationMethod { get; set; }
    public virtual void SetFilters(IInputFilter[] filters) => _filters = filters ?? new IInputFilter[0];
    public virtual IInputFilter[] GetFilters() => _filters;
    /// <summary>
    /// The color is ignored in this stub, while Android's SetTextColor changes the color the text
    /// is drawn in.
    /// </summary>
    public virtual void SetTextColor(Graphics.Color color) { }
    /// <summary>
    /// The color state list is ignored here as well, whereas Android draws the text in the color
    /// that the list gives for the view's current state.
    /// </summary>
    public virtual void SetTextColor(Content.Res.ColorStateList colors) { }

    public event EventHandler<TextChangedEventArgs> TextChanged;
    public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

    // setText: the filters see the whole new text against an empty destination, then the watchers fire.
    void SetTextCore(string value)
    {
        Java.Lang.ICharSequence src = new Java.Lang.String(value);
        foreach (var f in _filters)
        {
            var r = f.FilterFormatted(src, 0, src.Length(), new TextBuffer(""), 0, 0);
            if (r != null) src = r;
        }
        Change(src.ToString(), 0, _text.Length, src.Length());
    }

    /// <summary>An edit as the keyboard makes it: the source goes through the input filters, then replaces [st, en).</summary>
    internal void Replace(int st, int en, string source, bool byUser)
    {
        if (byUser) Error = null;
        Java.Lang.ICharSequence src = new Java.Lang.String(source);
        int s = 0, e = source.Length;
        foreach (var f in _filters)
        {
            var r = f.FilterFormatted(src, s, e, new TextBuffer(_text), st, en);
            if (r != null) { src = r; s = 0; e = r.Length(); }
        }
        var ins = src.ToString().Substring(s, e - s);
        if (ins.Length == 0 && st == en) return;
        Change(_text.Substring(0, st) + ins + _text.Substring(en), st, en - st, ins.Length);
    }

    void Change(string newText, int start, int before, int after)
    {
        _text = newText;
        TextChanged?.Invoke(this, new TextChangedEventArgs(new TextBuffer(_text), start, before, after));
        AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new TextBuffer(_text)));
    }

    public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }
}

public class EditText : TextView
{
    public EditText(Context context) : this(context, null) { }
    public EditText(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Focusable = true; FocusableInTouchMode = true; }
    protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    /// <summary>
    /// SetSelection does nothing in this stub; Android moves the cursor to index and throws when
    /// index lies outside the text.
    /// </summary>
    public void SetSelection(int index) { }
}

public class Button : TextView
{
    public Button(Context context) : this(context, null) { }
    public Button(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Clickable = true; Focusable = true; }
    protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
}

public interface ICheckable : IJavaObject
{
    bool Checked { get; set; }
    void Toggle();
}

public abstract class CompoundButton : Button, ICheckable
{
    bool _checked, _broadcasting;
    public CompoundButton(Context context) : this(context, null) { }
    public CompoundButton(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        if (attrs is XmlAttributeSet x && x.Get("checked") == "true") _checked = true;
    }
    protected CompoundButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

    public virtual bool Checked
    {
        get => _checked;
        set
        {
            if (_checked == value) return;
            _checked = value;
            if (_broadcasting) return;
            _broadcasting = true;
            try { CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); (ParentGroup as RadioGroup)?.ChildChanged(this); }
            finally { _broadcasting = false; }
        }
    }
    public virtual void Toggle() => Checked = !Checked;
    public override bool PerformClick() { Toggle(); base.PerformClick(); return true; }
    public event EventHandler<CheckedChangeEventArgs> CheckedChange;

    public class CheckedChangeEventArgs : EventArgs
    {
        public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
        public bool IsChecked { get; }
    }
}

public class CheckBox : CompoundButton
{
    public CheckBox(Context context) : base(context) { }
    public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
}

public class RadioButton : CompoundButton
{
    public RadioButton(Context context) : base(context) { }
    public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    public override void Toggle() { if (!Checked) base.Toggle(); }
}

public class CheckedTextView : TextView, ICheckable
{
    public CheckedTextView(Context context) : base(context) { }
    public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs) { if (attrs is XmlAttributeSet x && x.Get("checked") == "true") Checked = true; }
    public virtual bool Checked { get; set; }
    public virtual void Toggle() => Checked = !Checked;
}

public enum Orientation { Horizontal = 0, Vertical = 1 }

public class LinearLayout : ViewGroup
{
    public LinearLayout(Context context) : this(context, null) { }
    public LinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
    public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
    {
        if (attrs is XmlAttributeSet x && x.Get("orientation") == "vertical") Orientation = Orientation.Vertical;
    }
    protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public Orientation Orientation { get; set; }
}

public class FrameLayout : ViewGroup
{
    public FrameLayout(Context context) : this(context, null) { }
    public FrameLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }
    public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { }
    protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
}

public class RelativeLayout : ViewGroup
{
    public RelativeLayout(Context context) : this(context, null) { }
    public RelativeLayout(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
}

public class ScrollView : FrameLayout { public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { } }

public class RadioGroup : LinearLayout
{
    bool _protect;
    public RadioGroup(Context context) : base(context) { }
    public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public int CheckedRadioButtonId { get; private set; } = -1;
    public event EventHandler<CheckedChangeEventArgs> CheckedChange;
    void SetState(int id, bool on) { if (FindViewById(id) is RadioButton rb) { _protect = true; rb.Checked = on; _protect = false; } }
    void SetId(int id) { CheckedRadioButtonId = id; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id)); }
    internal override void OnChildAdded(View child)
    {
        if (child is RadioButton rb && rb.Checked) { _protect = true; if (CheckedRadioButtonId != -1) SetState(CheckedRadioButtonId, false); _protect = false; SetId(rb.Id); }
    }
    internal void ChildChanged(CompoundButton b)
    {
        if (_protect) return;
        _protect = true;
        if (CheckedRadioButtonId != -1) SetState(CheckedRadioButtonId, false);
        _protect = false;
        SetId(b.Id);
    }
    public class CheckedChangeEventArgs : EventArgs
    {
        public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
        public int CheckedId { get; }
    }
}

public class ImageView : View
{
    public ImageView(Context context) : this(context, null) { }
    public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
    public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
        if (attrs is XmlAttributeSet x && x.Get("src") is string src) DrawableName = src.Substring(src.IndexOf('/') + 1);
    }
    protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    public virtual void SetImageResource(int resId) => DrawableName = ResTable.Name(resId);
    public virtual void SetImageDrawable(Graphics.Drawables.Drawable drawable) => DrawableName = drawable?.ToString();
}

public class ImageButton : ImageView
{
    public ImageButton(Context context) : this(context, null) { }
    public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; Focusable = true; }
}

public class ProgressBar : View
{
    public ProgressBar(Context context) : this(context, null) { }
    public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
}

public class DatePicker : FrameLayout
{
    DateTime _date = DateTime.Today;
    IOnDateChangedListener _listener;
    public DatePicker(Context context) : this(context, null) { }
    public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public int Year => _date.Year;
    public int Month => _date.Month - 1;
    public int DayOfMonth => _date.Day;
    public DateTime DateTime { get => _date; set => _date = value.Date; }
    public long MaxDate { get; set; } = long.MaxValue;
    public bool CalendarViewShown { get; set; } = true;
    public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
    {
        _listener = onDateChangedListener;
        _date = new DateTime(year, monthOfYear + 1, dayOfMonth);
    }
    /// <summary>The person picks a date; no later than MaxDate, as the widget does.</summary>
    internal void SetByUser(DateTime d)
    {
        if (MaxDate != long.MaxValue && new DateTimeOffset(d).ToUnixTimeMilliseconds() > MaxDate) d = DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;
        if (d.Date == _date) return;
        _date = d.Date;
        _listener?.OnDateChanged(this, Year, Month, DayOfMonth);
    }
    public interface IOnDateChangedListener : IJavaObject { void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth); }
}

public class TimePicker : FrameLayout
{
    public TimePicker(Context context) : this(context, null) { }
    public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs) { var now = DateTime.Now; CurrentHour = now.Hour; CurrentMinute = now.Minute; }
    public int CurrentHour { get; set; }
    public int CurrentMinute { get; set; }
    /// <summary>
    /// The 12/24-hour choice is ignored in this stub, unlike Android, where it switches how the
    /// picker shows and lets the person enter the hour.
    /// </summary>
    public void SetIs24HourView(bool is24HourView) { }
    internal void SetByUser(int hour, int minute) { CurrentHour = hour; CurrentMinute = minute; }
}

public class TabWidget : LinearLayout { public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs) { } }

/// <summary>Tabs: each tab's indicator (a TextView with id android:title) goes into the TabWidget.</summary>
public class TabHost : FrameLayout
{
    TabWidget _widget;
    public TabHost(Context context, IAttributeSet attrs) : base(context, attrs) { }
    public TabWidget TabWidget => _widget ??= FindViewById<TabWidget>(Android.Resource.Id.Tabs) ?? AddWidget();
    TabWidget AddWidget() { var w = new TabWidget(Context, null) { Id = Android.Resource.Id.Tabs }; AddView(w, 0); return w; }
    /// <summary>
    /// In this stub the tag serves as the label until SetIndicator replaces it, so a spec without
    /// SetIndicator still adds a tab; Android's AddTab throws for a spec that has no indicator.
    /// </summary>
    public TabSpec NewTabSpec(string tag) => new TabSpec { Label = tag };
    public void AddTab(TabSpec tabSpec)
    {
        var indicator = new LinearLayout(Context);
        indicator.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = tabSpec.Label });
        TabWidget.AddView(indicator);
    }
    public class TabSpec : Java.Lang.Object
    {
        internal string Label;
        public TabSpec SetIndicator(string label) { Label = label; return this; }
        /// <summary>
        /// The view id is ignored in this stub, while Android shows the view with that id as the
        /// tab's content whenever the tab is selected.
        /// </summary>
        public TabSpec SetContent(int viewId) => this;
    }
}

public enum ToastLength { Short = 0, Long = 1 }

public class Toast : Java.Lang.Object
{
    string _text;
    Toast(string text, ToastLength duration) { _text = text; Duration = duration; }
    public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);
    public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(text?.ToString(), duration);
    public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(ResTable.String(resId), duration);
    public ToastLength Duration { get; set; }
    public virtual void Show() => AndroidHost.AddToast(_text);
}
