// DevExpress ASPxGridViewExporter (商業軟體，無法取得) 的替身：格線的資料列與資料欄輸出成 Excel 可開啟的 HTML 表格 (.xls)。
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace DevExpress.Web.ASPxGridView.Export {
    public delegate void ASPxGridViewExportRenderingEventHandler(object sender, ASPxGridViewExportRenderingEventArgs e);

    public class ASPxGridViewExportRenderingEventArgs : EventArgs {
        private ASPxGridView grid;

        public ASPxGridViewExportRenderingEventArgs(ASPxGridView grid, GridViewColumn column, GridViewRowType rowType, int visibleIndex, string text) {
            this.grid = grid;
            Column = column;
            RowType = rowType;
            VisibleIndex = visibleIndex;
            Text = text;
        }

        public GridViewColumn Column { get; private set; }
        public GridViewRowType RowType { get; private set; }
        public int VisibleIndex { get; private set; }
        public string Text { get; set; }

        public object GetValue(string fieldName) {
            return grid.GetRowValues(VisibleIndex, fieldName);
        }
    }

    public class ASPxGridViewExporter : Control {
        public event ASPxGridViewExportRenderingEventHandler RenderBrick;

        public string GridViewID { get; set; }

        public void WriteXlsToResponse(string fileName, bool saveAsFile) {
            ASPxGridView grid = (ASPxGridView)NamingContainer.FindControl(GridViewID);
            // Takes every data column, including hidden ones, whereas the DevExpress exporter
            // leaves out columns that are not visible.
            GridViewDataColumn[] cols = grid.Columns.OfType<GridViewDataColumn>().ToArray();
            StringBuilder sb = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body><table border=\"1\">");
            for (int i = -1; i < grid.VisibleRowCount; i++) {
                sb.Append("<tr>");
                foreach (GridViewDataColumn col in cols) {
                    ASPxGridViewExportRenderingEventArgs e = i < 0
                        ? new ASPxGridViewExportRenderingEventArgs(grid, col, GridViewRowType.Header, i, col.Caption)
                        : new ASPxGridViewExportRenderingEventArgs(grid, col, GridViewRowType.Data, i, ASPxGridView.DisplayText(grid.GetRowValues(i, col.FieldName)));
                    if (RenderBrick != null) RenderBrick(this, e);
                    sb.Append("<td>").Append(HttpUtility.HtmlEncode(e.Text)).Append("</td>");
                }
                sb.Append("</tr>");
            }
            sb.Append("</table></body></html>");

            HttpResponse r = Page.Response;
            r.Clear();
            r.ContentType = "application/vnd.ms-excel";
            r.AddHeader("Content-Disposition", (saveAsFile ? "attachment" : "inline") + "; filename*=UTF-8''" + Uri.EscapeDataString(fileName + ".xls"));
            r.Write(sb.ToString());
            r.End();
        }
    }
}
