namespace Dorleren.Cartography.MapUpdate.Client.renu.Classes
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Class which enables the definition of dynamic columns via a dependency property.
    /// </summary>
    public class GridColumns
    {
        /// <summary>
        /// DependencyProperty which allows to set a grid's column count via <see cref="SetColumnCount"/>
        /// </summary>
        public static readonly DependencyProperty ColumnCountProperty = 
            DependencyProperty.RegisterAttached("ColumnCount", typeof(int), typeof(GridColumns), new PropertyMetadata(-1, ColumnCountChanged));

        /// <summary>
        /// Returns the number of grid columns.
        /// </summary>
        /// <param name="obj">The object on which to query the value.</param>
        /// <returns>The number of grid columns.</returns>
        public static int GetColumnCount(DependencyObject obj)
        {
            return (int)obj.GetValue(ColumnCountProperty);
        }

        /// <summary>
        /// Sets the columns count for the given object.
        /// </summary>
        /// <param name="obj">The object on which to set the value.</param>
        /// <param name="value">The number of grid columns to use.</param>
        public static void SetColumnCount(DependencyObject obj, int value)
        {
            obj.SetValue(ColumnCountProperty, value);
        }

        /// <summary>
        /// called when the <see cref="ColumnCountProperty"/> changes. Dynamically adds or removes columns when set.
        /// </summary>
        /// <param name="obj">The object whose value changed.</param>
        /// <param name="e">The change event arguments.</param>
        public static void ColumnCountChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Non-Grid targets and negative counts are ignored. The default of -1 therefore leaves
            // a grid's own column definitions alone until a count is set.
            if(!(obj is Grid) || ((int)e.NewValue) < 0)
            {
                return;
            }

            Grid grid = (Grid)obj;

            // Existing definitions are removed first, including any declared in markup, so the
            // grid ends up with exactly the new count. A count of 0 leaves no column definitions.
            grid.ColumnDefinitions.Clear();

            for(int i = 0; i < (int)e.NewValue; i++)
            {
                // Each column keeps the ColumnDefinition defaults, so the columns share the width
                // equally.
                ColumnDefinition c = new ColumnDefinition();
                grid.ColumnDefinitions.Add(c);
            }
        }
    }
}
