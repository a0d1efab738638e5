/*
 * A XamDataGrid that draws dotted tree connector lines for nested records. OnApplyTemplate places
 * a Canvas behind the template part "PART_ContentSiteGrid". On every change of the records in
 * view, ViewChanged adjusts record spacing and then redraws all lines on that canvas. Line
 * positions come from translating points in each record presenter into canvas coordinates, so they
 * follow the current layout. The group-by area is turned off at initialization.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Lib;

namespace WpfControls.Elements
{
    public class MyTreeDataGrid : XamDataGrid
    {
        /// <summary>
        /// Canvas that holds every connector Path. It is cleared and refilled on each view change.
        /// </summary>
        private readonly Canvas _container = new Canvas();

        /// <summary>
        /// Shared dotted dark-gray style for every line. The dash array 0.5, 1 gives short dashes
        /// with gaps, and the style is built in OnApplyTemplate.
        /// </summary>
        private Style _style;

        private void SetStyle()
        {
            _style = new Style();
            _style.Setters.Add(new Setter(System.Windows.Shapes.Path.StrokeProperty, Brushes.DarkGray));
            _style.Setters.Add(new Setter(System.Windows.Shapes.Path.StrokeThicknessProperty, 1.0));
            _style.Setters.Add(new Setter(System.Windows.Shapes.Path.StrokeDashArrayProperty, 
                new DoubleCollection(new double[] { 0.5, 1 })));
        }

        public override void OnApplyTemplate()
        {
            try
            {
                base.OnApplyTemplate();
                SetStyle();
                if (Utilities.GetDescendantFromName(this, "PART_ContentSiteGrid") is Grid element)
                {
                    // A ZIndex of -1 keeps the lines behind the record presenters in the content
                    // grid.
                    Panel.SetZIndex(_container, -1);
                    element.Children.Add(_container);
                }
            }
            catch (Exception ex)
            {
                // Any exception from template setup is passed to the logger and not rethrown, so
                // the grid still loads without the line canvas.
                Logger.LogException(ex);
            }

        }

        protected override void OnRecordsInViewChanged(RecordsInViewChangedEventArgs args)
        {
            ViewChanged();
            base.OnRecordsInViewChanged(args);
        }

        private void ViewChanged()
        {
            // Order matters: ShowFirstVerticalLine clears the canvas, so it must run before the
            // two other drawing steps, or their lines would be erased.
            SetAbstände();
            ShowFirstVerticalLine();
            ShowInnerVerticalLines();
            ShowHorizontalLines();
        }

        /// <summary>
        /// Adds 10 px of bottom margin under each last child, and gives the cells of the record
        /// that follows a top border of 1. For example, with children A and B (B last) followed by
        /// C, B gets the margin and C's cells get the top border.
        /// </summary>
        private void SetAbstände()
        {
            var first = false;
            foreach (var record in GetRecordsInView(true))
            {
                var e = IstLastChild(record);
                var padding = e ? 10 : 0;
                if (RecordPresenter.FromRecord(record) is DataRecordPresenter dataRecordPresenter)
                {
                    dataRecordPresenter.Margin = new Thickness(0, 0, 0, padding);

                    var borderTop = first ? 1 : 0;
                    var cells = dataRecordPresenter.GetChildCellValuePresenters();
                    foreach (var cell in cells)
                    {
                        cell.BorderThickness = new Thickness(1, borderTop, 0, 1);
                    }

                    // Updated only when a presenter exists, so a record without a presenter does
                    // not reset the border flag.
                    first = e;
                }
            }
        }

        private bool IstLastChild(Record record)
        {
            var parent = record.ParentCollection;
            if (parent != null)
            {
                // A record is a last child when it sits at index Count - 1 of its parent
                // collection. Records without a parent collection never count.
                var recordIndex = parent.IndexOf(record);
                if (recordIndex == parent.Count - 1)
                    return true;
            }
            return false;
        }

        private void ShowHorizontalLines()
        {
            foreach (var record in GetRecordsInView(true))
            {
                if (record.ParentDataRecord != null)
                {
                    if (RecordPresenter.FromRecord(record) is DataRecordPresenter dataRecordPresenter)
                    {
                        // For a leaf, A starts at x0 + 2.5 and ends at x0 + 0.5 after the -2
                        // shift, while B lands at x0 + 2.5 - 11 + 1 = x0 - 7.5. A record with
                        // children starts at x0 + 17, giving A = x0 + 15 and B = x0 - 7.5. Both
                        // stubs reach the same left point at mid-height.
                        var start = record.HasChildren ? 17 : 2.5;
                        var end = record.HasChildren ? 25.5 : 11.0;
                        var pointA = dataRecordPresenter.TranslatePoint(new Point(start, dataRecordPresenter.ActualHeight / 2), _container);
                        var pointB = new Point(pointA.X - end, pointA.Y);

                        pointB.X += 1;
                        pointA.X -= 2;

                        var path = new System.Windows.Shapes.Path { Style = _style };
                        var geometry = new LineGeometry(pointB, pointA);
                        path.Data = geometry;
                        _container.Children.Add(path);
                    }
                }
            }
        }

        private void ShowInnerVerticalLines()
        {
            // Grouping by parent gives one vertical line per parent that has visible children.
            // Top-level records, whose key is null, are skipped.
            var groups = GetRecordsInView(true).GroupBy(r => r.ParentDataRecord);
            foreach (var record in groups)
            {
                if (record.Key != null)
                {
                    if (RecordPresenter.FromRecord(record.Key) is DataRecordPresenter key &&
                        RecordPresenter.FromRecord(record.LastOrDefault()) is DataRecordPresenter lastChild)
                    {
                        var pointA = key.TranslatePoint(
                            new Point(9.5, key.ActualHeight / 2),
                            _container);
                        var pointB = lastChild.TranslatePoint(
                            new Point(9.5, lastChild.ActualHeight / 2),
                            _container);

                        // Copying X from the parent point makes the line exactly vertical, from
                        // the parent's center down to its last visible child's center at the
                        // parent's x + 9.5.
                        pointB.X = pointA.X;
                        var path = new System.Windows.Shapes.Path { Style = _style };
                        var geometry = new LineGeometry(pointA, pointB);
                        path.Data = geometry;
                        _container.Children.Add(path);
                    }
                }
            }
        }

        private void ShowFirstVerticalLine()
        {
            // Draws the main trunk from the first to the last visible record at x = 9.5. If
            // nothing is in view, the canvas is just cleared.
            var first = GetRecordsInView(true).FirstOrDefault();
            if (first != null)
            {
                if (RecordPresenter.FromRecord(first) is DataRecordPresenter firstPresenter &&
                    RecordPresenter.FromRecord(GetRecordsInView(true).LastOrDefault()) is DataRecordPresenter lastPresenter)
                {
                    var pointA = firstPresenter.TranslatePoint(
                        new Point(9.5, firstPresenter.ActualHeight / 2),
                        _container);
                    var pointB = lastPresenter.TranslatePoint(
                        new Point(9.5, lastPresenter.ActualHeight / 2),
                        _container);

                    if (firstPresenter.Record.ParentDataRecord != null)
                    {
                        // Nested records are shifted left by NestingDepth / 2 * 17 px, so a depth
                        // of 2 moves the point 17 px. When the first visible record is nested, the
                        // line also starts at the top edge (Y = 0), as if it continued from above.
                        pointA.X -= firstPresenter.Record.NestingDepth / 2 * 17;
                        pointA.Y = 0;
                    }

                    if (lastPresenter.Record.ParentDataRecord != null)
                    {
                        pointB.X = pointB.X -
                                   lastPresenter.Record.NestingDepth / 2 * 17;
                    }

                    // Clearing here removes all lines from the previous view before anything new
                    // is drawn.
                    _container.Children.Clear();
                    var path = new System.Windows.Shapes.Path();
                    path.Style = _style;
                    var geometry = new LineGeometry(pointA, pointB);
                    path.Data = geometry;
                    _container.Children.Add(path);
                }
            }
            else
            {
                _container.Children.Clear();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            GroupByAreaLocation = GroupByAreaLocation.None;
        }
    }
}
