/*
 * Provides a WPF panel that lays out its visible children in one of seven modes, a control that
 * minimizes, maximizes or restores, and closes the window it sits in, and ICommand classes built
 * on delegates. RenleniaLayout sends both layout passes through one method per mode with an
 * isMeasure flag. The arrange pass recomputes positions from the DesiredSize values left by the
 * measure pass, so it depends on measure having run first. The panel's five properties share
 * metadata that invalidates measure and arrange when any of them changes. RenleniaWindowButton
 * finds its window when loaded and wires its template's named buttons to it, and the commands
 * leave change notification to CommandManager.
 */
[assembly: System.Reflection.AssemblyFileVersion("1.2.0.0")]
[assembly: System.Reflection.AssemblyProduct("TeltaBex")]
[assembly: System.Reflection.AssemblyTitle("TeltaBex")]
[assembly: System.Reflection.AssemblyVersion("1.2.0.0")]
[assembly: System.Windows.ThemeInfo(System.Windows.ResourceDictionaryLocation.None, System.Windows.ResourceDictionaryLocation.SourceAssembly)]
namespace BelsaRen.Controls
{
    /// <summary>
    /// Panel whose placement is chosen by Mode. Popup and Collapsed children take no slot and are
    /// neither measured nor arranged, and every index a mode uses counts only the remaining
    /// children.
    /// </summary>
    public sealed class RenleniaLayout : System.Windows.Controls.Panel
    {
        public static readonly System.Windows.DependencyProperty ModeProperty;
        public static readonly System.Windows.DependencyProperty SizeProperty;
        public static readonly System.Windows.DependencyProperty SpaceProperty;
        public static readonly System.Windows.DependencyProperty ColumnProperty;
        public static readonly System.Windows.DependencyProperty MaxColumnProperty;
        static RenleniaLayout()
        {
            // Shared by all five properties: any change invalidates both measure and arrange, and
            // bindings to them are two-way unless a binding says otherwise.
            const System.Windows.FrameworkPropertyMetadataOptions options =
                System.Windows.FrameworkPropertyMetadataOptions.AffectsMeasure
                | System.Windows.FrameworkPropertyMetadataOptions.AffectsArrange
                | System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault;
            ModeProperty = System.Windows.DependencyProperty.Register("Mode", typeof(NutLayoutMode), typeof(RenleniaLayout),
                new System.Windows.FrameworkPropertyMetadata(NutLayoutMode.None, options));
            // NaN means unset: Horizontal and Vertical then use each child's desired extent, and
            // column counting uses 100.
            SizeProperty = System.Windows.DependencyProperty.Register("Size", typeof(double), typeof(RenleniaLayout),
                new System.Windows.FrameworkPropertyMetadata(double.NaN, options));
            SpaceProperty = System.Windows.DependencyProperty.Register("Space", typeof(double), typeof(RenleniaLayout),
                new System.Windows.FrameworkPropertyMetadata(0d, options));
            // Zero or any negative value lets GetColumn derive the count from the width; -1 is the
            // default.
            ColumnProperty = System.Windows.DependencyProperty.Register("Column", typeof(int), typeof(RenleniaLayout),
                new System.Windows.FrameworkPropertyMetadata(-1, options));
            // Upper bound applied after the column count is computed, whether fixed or derived;
            // int.MaxValue leaves it unbounded.
            MaxColumnProperty = System.Windows.DependencyProperty.Register("MaxColumn", typeof(int), typeof(RenleniaLayout),
                new System.Windows.FrameworkPropertyMetadata(int.MaxValue, options));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenleniaLayout),
                new System.Windows.FrameworkPropertyMetadata(typeof(RenleniaLayout)));
        }

        [System.ComponentModel.Category("RenleniaLayout")]
        public NutLayoutMode Mode
        {
            get { return (NutLayoutMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        [System.ComponentModel.Category("RenleniaLayout")]
        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        [System.ComponentModel.Category("RenleniaLayout")]
        public double Space
        {
            get { return (double)GetValue(SpaceProperty); }
            set { SetValue(SpaceProperty, value); }
        }

        [System.ComponentModel.Category("RenleniaLayout")]
        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        [System.ComponentModel.Category("RenleniaLayout")]
        public int MaxColumn
        {
            get { return (int)GetValue(MaxColumnProperty); }
            set { SetValue(MaxColumnProperty, value); }
        }

        /// <summary>
        /// Walks InternalChildren in order, skipping Popup and Collapsed children, and numbers the
        /// rest from zero, so Grid, Column and Flow indexes have no gaps. Hidden children still get
        /// a slot because only Collapsed is skipped.
        /// </summary>
        private void Each(System.Action<int, System.Windows.UIElement> action)
        {
            int visibleIndex = 0;
            foreach (System.Windows.UIElement child in InternalChildren)
            {
                if (child is System.Windows.Controls.Primitives.Popup)
                    continue;
                if (child != null && child.Visibility == System.Windows.Visibility.Collapsed)
                    continue;
                if (action != null)
                    action(visibleIndex++, child);
            }
        }

        /// <summary>
        /// Returns Size when it is a finite number, otherwise the given child extent; Horizontal
        /// and Vertical use it so that a set Size gives every child the same slot.
        /// </summary>
        private double GetSize(double childSize)
        {
            return GetValue(Size, childSize);
        }

        /// <summary>
        /// Nominal item width for deriving columns: Size if finite, else 100.
        /// </summary>
        private double GetSize()
        {
            return GetValue(Size, 100d);
        }

        private double GetSpace()
        {
            return GetValue(Space, 0d);
        }

        /// <summary>
        /// Derives the column count for Grid, Column, Flow and FlowBest. With Column unset it fits
        /// as many Size-wide items plus gaps as the width allows: width 330, Space 10 and Size 100
        /// give 340 / 110 = 3.09. The result is clamped to at least 1 and at most MaxColumn, then
        /// truncated, so 3.09 becomes 3; a width of 0 still yields one column.
        /// </summary>
        private int GetColumn(double width)
        {
            double columns = Column > 0 ? Column : (width + GetSpace()) / (GetSize() + GetSpace());
            return (int)System.Math.Min(System.Math.Max(columns, 1d), MaxColumn);
        }

        /// <summary>
        /// Maps NaN and either infinity to defVal; this is how an unbounded measure width becomes 0
        /// for the width-driven modes.
        /// </summary>
        private static double GetValue(double num, double defVal = 0d)
        {
            if (double.IsNaN(num) || double.IsInfinity(num))
                return defVal;
            return num;
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            return MeasureOrArrange(constraint, true);
        }

        /// <summary>
        /// Positions come from the mode method; its returned size is dropped and the panel reports
        /// the full arrange size.
        /// </summary>
        protected override System.Windows.Size ArrangeOverride(System.Windows.Size arrangeSize)
        {
            MeasureOrArrange(arrangeSize, false);
            return arrangeSize;
        }

        /// <summary>
        /// Both passes go through one method per mode, so measuring and arranging share the same
        /// position math. None and any value outside the enum fall to DefaultLayout.
        /// </summary>
        private System.Windows.Size MeasureOrArrange(System.Windows.Size size, bool isMeasure)
        {
            switch (Mode)
            {
                case NutLayoutMode.Horizontal:
                    return HorizontalLayout(size, isMeasure);
                case NutLayoutMode.Vertical:
                    return VerticalLayout(size, isMeasure);
                case NutLayoutMode.Grid:
                    return GridLayout(size, isMeasure);
                case NutLayoutMode.Column:
                    return ColumnLayout(size, isMeasure);
                case NutLayoutMode.Flow:
                    return FlowLayout(size, isMeasure);
                case NutLayoutMode.FlowBest:
                    return FlowBestLayout(size, isMeasure);
                default:
                    return DefaultLayout(size, isMeasure);
            }
        }

        /// <summary>
        /// Overlays children: each is measured with the full constraint, the panel asks for the
        /// largest width and the largest height among them, and each is arranged over the whole
        /// final area.
        /// </summary>
        private System.Windows.Size DefaultLayout(System.Windows.Size size, bool isMeasure)
        {
            var result = new System.Windows.Size();
            Each((index, child) =>
            {
                if (isMeasure)
                {
                    child.Measure(size);
                    result.Width = System.Math.Max(result.Width, child.DesiredSize.Width);
                    result.Height = System.Math.Max(result.Height, child.DesiredSize.Height);
                }
                else
                {
                    child.Arrange(new System.Windows.Rect(size));
                }
            });
            return result;
        }

        /// <summary>
        /// Places children in a row from left to right. Measure gives children unlimited width, and
        /// each slot is Size or the child's desired width. The running result.Width is the next
        /// child's left edge. Space follows every child and the last one is taken off: widths 40
        /// and 60 with Space 5 sum to 110 and report 105. On arrange, the slot height is the full
        /// final height.
        /// </summary>
        private System.Windows.Size HorizontalLayout(System.Windows.Size size, bool isMeasure)
        {
            if (isMeasure)
                size.Width = double.PositiveInfinity;
            var result = new System.Windows.Size();
            double space = GetSpace();
            Each((index, child) =>
            {
                if (isMeasure)
                    child.Measure(size);
                double childWidth = GetSize(child.DesiredSize.Width);
                if (isMeasure)
                    result.Height = System.Math.Max(result.Height, child.DesiredSize.Height);
                else
                    child.Arrange(new System.Windows.Rect(result.Width, 0d, childWidth, size.Height));
                result.Width += childWidth + space;
            });
            if (isMeasure)
                result.Width = System.Math.Max(result.Width - space, 0d);
            return result;
        }

        /// <summary>
        /// Column counterpart of HorizontalLayout: unlimited height when measuring, and slots of
        /// Size or desired height stacked downward with Space between, each as wide as the final
        /// area.
        /// </summary>
        private System.Windows.Size VerticalLayout(System.Windows.Size size, bool isMeasure)
        {
            if (isMeasure)
                size.Height = double.PositiveInfinity;
            var result = new System.Windows.Size();
            double space = GetSpace();
            Each((index, child) =>
            {
                if (isMeasure)
                    child.Measure(size);
                double childHeight = GetSize(child.DesiredSize.Height);
                if (isMeasure)
                    result.Width = System.Math.Max(result.Width, child.DesiredSize.Width);
                else
                    child.Arrange(new System.Windows.Rect(0d, result.Height, size.Width, childHeight));
                result.Height += childHeight + space;
            });
            if (isMeasure)
                result.Height = System.Math.Max(result.Height - space, 0d);
            return result;
        }

        /// <summary>
        /// Square cells. The pitch is (width + Space) / columns and the cell is the pitch minus
        /// Space: width 330, Space 10 and 3 columns give a pitch of 113.33 and cells of 103.33.
        /// Height is rows times pitch minus the trailing Space, so 7 children in 3 columns take 3
        /// rows and 330 units. An unbounded width becomes 0, and cells shrink to zero size.
        /// </summary>
        private System.Windows.Size GridLayout(System.Windows.Size size, bool isMeasure)
        {
            var result = new System.Windows.Size { Width = GetValue(size.Width, 0d) };
            double space = GetSpace();
            int column = GetColumn(result.Width);
            double itemSize = System.Math.Max((result.Width + space) / column, 0d);
            if (isMeasure)
            {
                // The row count comes from the children that Each visits, so a skipped child takes
                // no row.
                int count = 0;
                Each((index, child) => count++);
                double rows = System.Math.Ceiling((double)count / column);
                result.Height = System.Math.Max(rows * itemSize - space, 0d);
            }
            Each((index, child) =>
            {
                double cellSize = System.Math.Max(itemSize - space, 0d);
                if (isMeasure)
                    child.Measure(new System.Windows.Size(cellSize, cellSize));
                else
                    child.Arrange(new System.Windows.Rect(index % column * itemSize, index / column * itemSize, cellSize, cellSize));
            });
            return result;
        }

        /// <summary>
        /// Rows of equal-width cells, where each row starts below the tallest child of the row
        /// above, so children in a row share a top. Item width is (width + Space) / columns minus
        /// Space; the Max with Space keeps it from going below zero.
        /// </summary>
        private System.Windows.Size ColumnLayout(System.Windows.Size size, bool isMeasure)
        {
            if (isMeasure)
                size.Height = double.PositiveInfinity;
            var result = new System.Windows.Size { Width = GetValue(size.Width, 0d) };
            double space = GetSpace();
            int column = GetColumn(result.Width);
            double itemWidth = System.Math.Max((result.Width + space) / column, space) - space;
            if (isMeasure)
                size.Width = itemWidth;

            // rowTops maps a row number to its top; the entry for row r + 1 grows to the largest
            // bottom-plus-Space in row r. Heights 30, 50 and 20 in 2 columns with Space 10 give
            // tops 0, 60 and 90. Keys stay consecutive from 0, so the entry at Count - 1 is the
            // one after the last row.
            var rowTops = new System.Collections.Generic.Dictionary<int, double> { { 0, 0d } };
            // Runs in both passes; on arrange the tops are rebuilt from the DesiredSize values
            // kept from measure.
            Each((index, child) =>
            {
                if (isMeasure)
                    child.Measure(size);
                int nextRow = index / column + 1;
                double current = rowTops.ContainsKey(nextRow) ? rowTops[nextRow] : 0d;
                rowTops[nextRow] = System.Math.Max(current, rowTops[nextRow - 1] + child.DesiredSize.Height + space);
            });

            if (isMeasure)
            {
                // Last key minus the trailing Space gives 90 - 10 = 80 in that example; with no
                // children only key 0 exists and the height is 0.
                result.Height = System.Math.Max(rowTops[rowTops.Count - 1] - space, 0d);
            }
            else
            {
                // Arranges once rowTops is complete: column index % column, top from rowTops,
                // width itemWidth, height the child's desired height.
                Each((index, child) =>
                {
                    int row = index / column;
                    child.Arrange(new System.Windows.Rect(index % column * (itemWidth + space), rowTops[row], itemWidth, child.DesiredSize.Height));
                });
            }
            return result;
        }

        /// <summary>
        /// Columns stack independently: child i sits directly under child i - columns, so children
        /// fill the columns in turn and rows no longer share a top. Heights 30, 50 and 20 in 2
        /// columns with Space 10 put the third child at top 40, where ColumnLayout would put it at
        /// 60.
        /// </summary>
        private System.Windows.Size FlowLayout(System.Windows.Size size, bool isMeasure)
        {
            if (isMeasure)
                size.Height = double.PositiveInfinity;
            var result = new System.Windows.Size { Width = GetValue(size.Width, 0d) };
            double space = GetSpace();
            int column = GetColumn(result.Width);
            double itemWidth = System.Math.Max((result.Width + space) / column, space) - space;
            if (isMeasure)
                size.Width = itemWidth;

            // bottoms maps a child index to its bottom edge plus Space; keys run from 0 without
            // gaps.
            var bottoms = new System.Collections.Generic.Dictionary<int, double>();
            Each((index, child) =>
            {
                if (isMeasure)
                    child.Measure(size);
                double top = index >= column ? bottoms[index - column] : 0d;
                if (!isMeasure)
                    child.Arrange(new System.Windows.Rect(index % column * (itemWidth + space), top, itemWidth, child.DesiredSize.Height));
                bottoms[index] = top + child.DesiredSize.Height + space;
            });

            if (isMeasure)
            {
                // The last min(columns, count) children hold one per column and each is the lowest
                // in its column. The tallest of them minus Space is the panel height: 60 in that
                // example.
                int lastCount = System.Math.Min(column, bottoms.Count);
                for (int offset = 0; offset < lastCount; offset++)
                    result.Height = System.Math.Max(result.Height, bottoms[bottoms.Count - offset - 1] - space);
            }
            return result;
        }

        /// <summary>
        /// Masonry placement: the first children fill the columns left to right, then each later
        /// child goes to the shortest column. Ties go to the leftmost column because the comparison
        /// is strict.
        /// </summary>
        private System.Windows.Size FlowBestLayout(System.Windows.Size size, bool isMeasure)
        {
            if (isMeasure)
                size.Height = double.PositiveInfinity;
            var result = new System.Windows.Size { Width = GetValue(size.Width, 0d) };
            double space = GetSpace();
            int column = GetColumn(result.Width);
            double itemWidth = System.Math.Max((result.Width + space) / column, space) - space;
            if (isMeasure)
                size.Width = itemWidth;

            // Here bottoms maps a column number, not a child index, to that column's bottom plus
            // Space.
            var bottoms = new System.Collections.Generic.Dictionary<int, double>();
            Each((index, child) =>
            {
                if (isMeasure)
                    child.Measure(size);
                double left = 0d;
                double top = 0d;
                double height = child.DesiredSize.Height;
                if (index < column)
                {
                    left = index * (itemWidth + space);
                    bottoms[index] = height + space;
                }
                else
                {
                    // Adding the same height to every column keeps their order, so this picks the
                    // shortest column. Take heights 30, 50, 20 and 10 in 2 columns with Space 10:
                    // the first two leave bottoms of 40 and 60. The third child goes to column 0
                    // at top 40 (bottom 70), and the fourth to column 1 at top 60 (bottom 80).
                    int bestColumn = 0;
                    double bestBottom = double.NaN;
                    for (int col = 0; col < bottoms.Count; col++)
                    {
                        double bottom = bottoms[col] + height + space;
                        if (double.IsNaN(bestBottom) || bottom < bestBottom)
                        {
                            bestColumn = col;
                            bestBottom = bottom;
                        }
                    }
                    bottoms[bestColumn] = bestBottom;
                    left = bestColumn * (itemWidth + space);
                    // Takes the addition back off to recover the chosen column's old bottom, which
                    // is this child's top.
                    top = bestBottom - height - space;
                }
                if (!isMeasure)
                    child.Arrange(new System.Windows.Rect(left, top, itemWidth, height));
            });

            if (isMeasure)
            {
                // Tallest column minus trailing Space gives max(70, 80) - 10 = 70 in that example.
                // With fewer children than columns, only the filled columns have entries.
                for (int col = 0; col < bottoms.Count; col++)
                    result.Height = System.Math.Max(result.Height, bottoms[col] - space);
            }
            return result;
        }
    }
    /// <summary>
    /// How RenleniaLayout places its children; None stacks every child over the whole panel.
    /// </summary>
    public enum NutLayoutMode
    {
        None,
        Horizontal,
        Vertical,
        Grid,
        Column,
        Flow,
        FlowBest
    }
    /// <summary>
    /// Observable list of FrameworkElement items with no members of its own; change notifications
    /// come from ObservableCollection.
    /// </summary>
    public class SlideCollection : System.Collections.ObjectModel.ObservableCollection<System.Windows.FrameworkElement>
    {
    }
    /// <summary>
    /// Minimize, maximize/restore and close buttons for whichever Window contains the control.
    /// WindowState and ResizeMode have private setters and are set only from the owner window.
    /// </summary>
    public class RenleniaWindowButton : System.Windows.Controls.Control
    {
        internal static readonly System.Windows.DependencyProperty WindowStateProperty;
        internal static readonly System.Windows.DependencyProperty ResizeModeProperty;
        public static readonly System.Windows.DependencyProperty ButtonStyleProperty;
        /// <summary>
        /// Reassigned on each Loaded; it stays null until the control is inside a Window, and the
        /// buttons do nothing until then.
        /// </summary>
        private System.Windows.Window OwnerWindow;
        private System.Windows.Controls.Button PART_MinimizedButton;
        private System.Windows.Controls.Button PART_MaximizedButton;
        private System.Windows.Controls.Button PART_CloseButton;
        static RenleniaWindowButton()
        {
            WindowStateProperty = System.Windows.DependencyProperty.Register("WindowState", typeof(System.Windows.WindowState), typeof(RenleniaWindowButton));
            ResizeModeProperty = System.Windows.DependencyProperty.Register("ResizeMode", typeof(System.Windows.ResizeMode), typeof(RenleniaWindowButton));
            ButtonStyleProperty = System.Windows.DependencyProperty.Register("ButtonStyle", typeof(System.Windows.Style), typeof(RenleniaWindowButton));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RenleniaWindowButton),
                new System.Windows.FrameworkPropertyMetadata(typeof(RenleniaWindowButton)));
        }
        public RenleniaWindowButton()
        {
            Loaded += RenleniaWindowButton_Loaded;
        }

        internal System.Windows.WindowState WindowState
        {
            get { return (System.Windows.WindowState)GetValue(WindowStateProperty); }
            private set { SetValue(WindowStateProperty, value); }
        }

        internal System.Windows.ResizeMode ResizeMode
        {
            get { return (System.Windows.ResizeMode)GetValue(ResizeModeProperty); }
            private set { SetValue(ResizeModeProperty, value); }
        }

        public System.Windows.Style ButtonStyle
        {
            get { return (System.Windows.Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        /// <summary>
        /// Loaded can fire more than once, for example after the control is removed and added
        /// again. The handler on the previous window is therefore removed before the window is
        /// looked up anew; otherwise the old window would keep updating this control.
        /// </summary>
        private void RenleniaWindowButton_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (OwnerWindow != null)
                OwnerWindow.StateChanged -= OwnerWindow_StateChanged;
            OwnerWindow = System.Windows.Window.GetWindow(this);
            if (OwnerWindow == null)
                return;
            // Copied once here; later changes to the window's ResizeMode are not followed.
            ResizeMode = OwnerWindow.ResizeMode;
            // Copies the window state into WindowState, now and on each change, so the template
            // can react to it.
            WindowState = OwnerWindow.WindowState;
            OwnerWindow.StateChanged += OwnerWindow_StateChanged;
        }

        private void OwnerWindow_StateChanged(object sender, System.EventArgs e)
        {
            WindowState = OwnerWindow.WindowState;
        }

        /// <summary>
        /// Looks up the three named parts in the applied template and ignores a part that is
        /// missing or is not a Button. The click handlers read OwnerWindow only when clicked, so a
        /// template applied before Loaded still works once the window is found.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_MinimizedButton = GetTemplateChild("PART_MinimizedButton") as System.Windows.Controls.Button;
            PART_MaximizedButton = GetTemplateChild("PART_MaximizedButton") as System.Windows.Controls.Button;
            PART_CloseButton = GetTemplateChild("PART_CloseButton") as System.Windows.Controls.Button;

            if (PART_MinimizedButton != null)
            {
                PART_MinimizedButton.Click += (s, args) =>
                {
                    if (OwnerWindow != null)
                        OwnerWindow.WindowState = System.Windows.WindowState.Minimized;
                };
            }
            if (PART_MaximizedButton != null)
            {
                PART_MaximizedButton.Click += (s, args) =>
                {
                    // Only Normal maximizes; a Maximized or Minimized window is restored to
                    // Normal.
                    if (OwnerWindow != null)
                        OwnerWindow.WindowState = OwnerWindow.WindowState == System.Windows.WindowState.Normal
                            ? System.Windows.WindowState.Maximized
                            : System.Windows.WindowState.Normal;
                };
            }
            if (PART_CloseButton != null)
            {
                PART_CloseButton.Click += (s, args) =>
                {
                    if (OwnerWindow != null)
                        OwnerWindow.Close();
                };
            }
        }
    }
}
namespace BelsaRen.Controls.Binder
{
    /// <summary>
    /// Parameterless command: the parameter is ignored, a null canAction means always executable,
    /// and a null action makes Execute do nothing. DebuggerNonUserCode keeps the debugger from
    /// stepping into these members under Just My Code.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public class Command : BelsaRen.Controls.Binder.CommandBase
    {
        private readonly System.Func<bool> canAction;
        private readonly System.Action action;
        public Command(System.Action action)
        {
            this.action = action;
        }
        public Command(System.Action action, System.Func<bool> canAction)
        {
            this.action = action;
            this.canAction = canAction;
        }
        public override bool CanExecute(object parameter)
        {
            return canAction == null || canAction();
        }
        public override void Execute(object parameter)
        {
            if (action != null)
                action();
        }
    }
    /// <summary>
    /// A command whose action and predicate take the command parameter as T; a parameter that is
    /// not a T is passed as default(T).
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public class Command<T> : BelsaRen.Controls.Binder.CommandBase
    {
        private readonly System.Func<T, bool> canAction;
        private readonly System.Action<T> action;
        /// <summary>
        /// Either delegate may be null, with the same meaning as in Command.
        /// </summary>
        public Command(System.Action<T> action, System.Func<T, bool> canAction)
        {
            this.action = action;
            this.canAction = canAction;
        }
        public override bool CanExecute(object parameter)
        {
            return canAction == null || canAction(parameter is T value ? value : default(T));
        }
        public override void Execute(object parameter)
        {
            if (action != null)
                action(parameter is T value ? value : default(T));
        }
    }
    [System.Diagnostics.DebuggerNonUserCode]
    public abstract class CommandBase : System.Windows.Input.ICommand
    {
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);
        /// <summary>
        /// Handlers are attached to CommandManager's static RequerySuggested rather than stored
        /// here. They therefore fire whenever WPF requeries commands, not only when this command
        /// changes.
        /// </summary>
        public event System.EventHandler CanExecuteChanged
        {
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }
        /// <summary>
        /// Asks CommandManager to raise RequerySuggested, which makes every bound command source,
        /// not only this one, call CanExecute again.
        /// </summary>
        public void OnChanged()
        {
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
    }
}
