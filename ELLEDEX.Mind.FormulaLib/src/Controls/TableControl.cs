/*
 * Shows a VisualTable inside a Canvas and resizes the canvas to fit the table each time TableInfo
 * is assigned.
 */
using ELLEDEX.Mind.FormulaLib.Visuals;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    public class TableControl : Canvas
    {
        private VisualTable _visualTable;
        private VisualHost _visualHost;
        private Business.Model.Table.TableInfo _tableInfo;

        public Business.Model.Table.TableInfo TableInfo
        {
            get { return _tableInfo; }
            // The table gets its margin and origin and loads the data before it is measured, so
            // Width and Height reflect the new data when it is drawn.
            set
            {
                this._tableInfo = value;
                this._visualTable.Margin = new Thickness(5);
                this._visualTable.Location = new Point(0, 0);
                this._visualTable.InitialDataWithTableInfo(this._tableInfo);
                this.Width = _visualTable.Width;
                this.Height = _visualTable.Height;
                
                _visualTable.Render();
            }
        }

        public TableControl()
        {
            // The visual must exist before LoadVisualElement hands it to the host.
            _visualTable = new VisualTable();
            LoadVisualElement();
        }

        private void LoadVisualElement()
        {
            _visualHost = new VisualHost();
            _visualHost.Visuals = new List<Visual>();
            _visualHost.AddVisual(_visualTable);
            this.Children.Add(_visualHost);
        }

    }
}
