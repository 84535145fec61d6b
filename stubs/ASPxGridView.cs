// DevExpress ASPxGridView (商業軟體，無法取得) 的替身：只有頁面用到的成員，一般 HTML 表格加回傳 (postback)，
// 沒有 callback、分頁與外觀。命令 (新增、編輯、刪除、展開、標題篩選) 以 __doPostBack 回傳到格線。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;

namespace DevExpress.Web.ASPxGridView {
    public enum GridViewRowType { Header, Data }
    public enum ColumnCommandButtonType { Edit, Delete }

    public class GridViewColumn {
        public string Caption { get; set; }
    }

    public class GridViewCommandColumn : GridViewColumn {
        public bool ShowNewButton { get; set; }
        public bool ShowEditButton { get; set; }
        public bool ShowDeleteButton { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn {
        private GridViewDataColumnSettings settings = new GridViewDataColumnSettings();

        public string FieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewDataColumnSettings Settings { get { return settings; } }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer), BindingDirection.TwoWay)]
        public ITemplate EditItemTemplate { get; set; }
    }

    public class GridViewDataTextColumn : GridViewDataColumn {
    }

    public class GridViewDataDateColumn : GridViewDataColumn {
    }

    public class GridViewDataColumnSettings {
        public bool AllowHeaderFilter { get; set; }
    }

    public class GridViewColumnCollection : List<GridViewColumn> {
        public GridViewColumn this[string fieldName] {
            get { return this.OfType<GridViewDataColumn>().FirstOrDefault(c => c.FieldName == fieldName); }
        }
    }

    public class GridViewTemplates {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DetailRow { get; set; }
    }

    public class GridViewClientSideEvents {
        public string EndCallback { get; set; }
    }

    //樣板容器：Eval / Bind 的資料列
    public class GridViewTemplateContainer : Control, IDataItemContainer, INamingContainer {
        public GridViewTemplateContainer(object dataItem, int visibleIndex) {
            DataItem = dataItem;
            VisibleIndex = visibleIndex;
        }

        public object DataItem { get; private set; }
        public int VisibleIndex { get; private set; }
        public int DataItemIndex { get { return VisibleIndex; } }
        public int DisplayIndex { get { return VisibleIndex; } }
    }

    public class ASPxGridViewDetailRows {
        private ASPxGridView grid;

        internal ASPxGridViewDetailRows(ASPxGridView grid) {
            this.grid = grid;
        }

        public void CollapseAllRows() {
            grid.CollapseDetailRow();
        }
    }

    public class ASPxGridView : DataBoundControl, INamingContainer, IPostBackEventHandler {
        private GridViewColumnCollection columns = new GridViewColumnCollection();
        private GridViewTemplates templates = new GridViewTemplates();
        private GridViewClientSideEvents clientSideEvents = new GridViewClientSideEvents();
        private Dictionary<string, object> jsProperties = new Dictionary<string, object>();

        private DataView rows;                                          //顯示中的資料列
        private Table table;
        private List<TableRow> dataRows = new List<TableRow>();
        private Dictionary<string, Control> cellTemplates = new Dictionary<string, Control>();
        private Dictionary<GridViewDataColumn, Control> editTemplates = new Dictionary<GridViewDataColumn, Control>();
        private Dictionary<GridViewDataColumn, ASPxTextBox> editors = new Dictionary<GridViewDataColumn, ASPxTextBox>();
        private Dictionary<HyperLink, ASPxGridViewCommandButtonEventArgs> buttons = new Dictionary<HyperLink, ASPxGridViewCommandButtonEventArgs>();
        private TableRow detailRow;
        private Label editError;
        private string openHeaderFilter;

        public ASPxGridView() {
            DetailRows = new ASPxGridViewDetailRows(this);
        }

        public event ASPxGridViewEditorEventHandler CellEditorInitialize;
        public event ASPxDataInitNewRowEventHandler InitNewRow;
        public event ASPxDataValidationEventHandler RowValidating;
        public event ASPxDataInsertingEventHandler RowInserting;
        public event ASPxDataInsertedEventHandler RowInserted;
        public event ASPxDataUpdatingEventHandler RowUpdating;
        public event ASPxDataUpdatedEventHandler RowUpdated;
        public event ASPxDataDeletingEventHandler RowDeleting;
        public event ASPxDataDeletedEventHandler RowDeleted;
        public event ASPxStartRowEditingEventHandler StartRowEditing;
        public event ASPxGridViewDetailRowEventHandler DetailRowExpandedChanged;
        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxGridViewTableRowEventHandler HtmlRowPrepared;
        public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared;
        public event ASPxGridViewCommandButtonEventHandler CommandButtonInitialize;
        public event ASPxGridViewHeaderFilterEventHandler HeaderFilterFillItems;

        public string KeyFieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get { return columns; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get { return templates; } }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewClientSideEvents ClientSideEvents { get { return clientSideEvents; } }

        //回傳後交給 ClientSideEvents.EndCallback 的 s.<名稱>
        public Dictionary<string, object> JSProperties { get { return jsProperties; } }

        public ASPxGridViewDetailRows DetailRows { get; private set; }

        public int FocusedRowIndex {
            get { return (int?)ViewState["Focused"] ?? -1; }
            set { ViewState["Focused"] = value; }
        }

        public bool IsNewRowEditing {
            get { return (bool?)ViewState["New"] ?? false; }
        }

        public int EditingRowVisibleIndex {
            get { return (int?)ViewState["Edit"] ?? -1; }
        }

        private int ExpandedRowIndex {
            get { return (int?)ViewState["Expand"] ?? -1; }
        }

        public int VisibleRowCount {
            get { return rows == null ? 0 : rows.Count; }
        }

        private IEnumerable<GridViewDataColumn> DataColumns {
            get { return columns.OfType<GridViewDataColumn>(); }
        }

        public object GetRowValues(int visibleIndex, params string[] fieldNames) {
            if (rows == null || visibleIndex < 0 || visibleIndex >= rows.Count) return null;
            return RowValues(rows[visibleIndex], fieldNames);
        }

        public object GetRowValuesByKeyValue(object keyValue, params string[] fieldNames) {
            foreach (DataRowView r in rows) {
                if (r[KeyFieldName].Equals(keyValue)) return RowValues(r, fieldNames);
            }
            return null;
        }

        private static object RowValues(DataRowView r, string[] fieldNames) {
            if (fieldNames.Length == 1) return r[fieldNames[0]];
            return fieldNames.Select(f => r[f]).ToArray();
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id) {
            Control c;
            return cellTemplates.TryGetValue(visibleIndex + "|" + column.FieldName, out c) ? c.FindControl(id) : null;
        }

        public Control FindEditRowCellTemplateControl(GridViewDataColumn column, string id) {
            Control c;
            return editTemplates.TryGetValue(column, out c) ? c.FindControl(id) : null;
        }

        internal void CollapseDetailRow() {
            ViewState["Expand"] = -1;
            if (detailRow != null) detailRow.Visible = false;
        }

        protected override HtmlTextWriterTag TagKey {
            get { return HtmlTextWriterTag.Div; }
        }

        //子控制項只在繫結資料時建立：回傳時編輯器在 Page_Load 的 DataBind 之後才取得輸入值
        protected override void CreateChildControls() {
        }

        protected override void PerformDataBinding(IEnumerable data) {
            // Only a DataView is accepted, so any other data source makes this cast throw
            // InvalidCastException, whereas DevExpress ASPxGridView binds any list or data source.
            rows = (DataView)data;
            rows.RowFilter = string.Join(" and ", DataColumns.Select(c => ViewState["HF_" + c.FieldName] as string).Where(f => f != null));
            Controls.Clear();
            dataRows.Clear();
            cellTemplates.Clear();
            editTemplates.Clear();
            editors.Clear();
            buttons.Clear();
            detailRow = null;
            table = new Table { ID = "DXMainTable", EnableViewState = false, GridLines = GridLines.Both, CellPadding = 4 };
            Controls.Add(table);

            TableRow header = new TableRow();
            table.Rows.Add(header);
            foreach (GridViewColumn col in columns) {
                TableHeaderCell th = new TableHeaderCell();
                header.Cells.Add(th);
                GridViewCommandColumn cc = col as GridViewCommandColumn;
                if (cc != null && cc.ShowNewButton) th.Controls.Add(Command("新增", "NEW"));
                else th.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(col.Caption)));
                GridViewDataColumn dc = col as GridViewDataColumn;
                if (dc != null && dc.Settings.AllowHeaderFilter) AddHeaderFilter(th, dc);
            }

            if (IsNewRowEditing) AddEditForm(-1);
            for (int i = 0; i < rows.Count; i++) {
                TableRow tr = new TableRow();
                table.Rows.Add(tr);
                dataRows.Add(tr);
                foreach (GridViewColumn col in columns) {
                    TableCell td = new TableCell();
                    tr.Cells.Add(td);
                    GridViewCommandColumn cc = col as GridViewCommandColumn;
                    GridViewDataColumn dc = col as GridViewDataColumn;
                    if (cc != null) {
                        if (templates.DetailRow != null) td.Controls.Add(Command(i == ExpandedRowIndex ? "－" : "＋", "EXPAND|" + i));
                        if (cc.ShowEditButton) AddButton(td, "編輯", "EDIT|" + i, ColumnCommandButtonType.Edit, i);
                        if (cc.ShowDeleteButton) AddButton(td, "刪除", "DELETE|" + i, ColumnCommandButtonType.Delete, i);
                    }
                    else if (dc.DataItemTemplate != null) {
                        cellTemplates[i + "|" + dc.FieldName] = Instantiate(dc.DataItemTemplate, rows[i], i, "r" + i + "_" + dc.FieldName, td);
                    }
                    else {
                        td.Text = HttpUtility.HtmlEncode(DisplayText(rows[i][dc.FieldName]));
                    }
                }
                if (i == EditingRowVisibleIndex) AddEditForm(i);
                if (i == ExpandedRowIndex && templates.DetailRow != null) {
                    detailRow = new TableRow();
                    table.Rows.Add(detailRow);
                    TableCell td = new TableCell { ColumnSpan = columns.Count };
                    detailRow.Cells.Add(td);
                    Instantiate(templates.DetailRow, rows[i], i, "detail", td);
                }
            }
        }

        internal static string DisplayText(object value) {
            // Dates always render as yyyy-MM-dd whatever the culture, while DevExpress formats a
            // date column by its display format string or by the current culture's short date.
            return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd") : Convert.ToString(value);
        }

        private Control Instantiate(ITemplate template, object dataItem, int index, string id, Control parent) {
            GridViewTemplateContainer c = new GridViewTemplateContainer(dataItem, index) { ID = id };
            template.InstantiateIn(c);
            parent.Controls.Add(c);
            c.DataBind();
            return c;
        }

        private HyperLink Command(string text, string argument) {
            HyperLink link = new HyperLink { Text = text, NavigateUrl = Page.ClientScript.GetPostBackClientHyperlink(this, argument) };
            link.Style["margin-right"] = "6px";
            return link;
        }

        private void AddButton(TableCell td, string text, string argument, ColumnCommandButtonType type, int index) {
            HyperLink link = Command(text, argument);
            td.Controls.Add(link);
            buttons[link] = new ASPxGridViewCommandButtonEventArgs(type, index);
        }

        //標題篩選：按鈕列出 HeaderFilterFillItems 加入的值
        private void AddHeaderFilter(TableHeaderCell th, GridViewDataColumn dc) {
            th.Controls.Add(Command(ViewState["HF_" + dc.FieldName] == null ? "▼" : "▼*", "HF|0|" + dc.FieldName));
            if (openHeaderFilter != dc.FieldName) return;
            Panel list = new Panel();
            th.Controls.Add(list);
            list.Controls.Add(Command("(全部)", "HFSET|-1|" + dc.FieldName));
            List<ASPxGridViewHeaderFilterValue> values = FillHeaderFilter(dc);
            for (int i = 0; i < values.Count; i++) {
                list.Controls.Add(new LiteralControl("<br/>"));
                list.Controls.Add(Command(values[i].DisplayText, "HFSET|" + i + "|" + dc.FieldName));
            }
        }

        private List<ASPxGridViewHeaderFilterValue> FillHeaderFilter(GridViewDataColumn dc) {
            // e.Values starts empty in this stub, so the filter list shows only the values a
            // handler adds. DevExpress pre-fills it with the column's distinct values, which
            // handlers may clear.
            ASPxGridViewHeaderFilterEventArgs e = new ASPxGridViewHeaderFilterEventArgs(dc);
            if (HeaderFilterFillItems != null) HeaderFilterFillItems(this, e);
            return e.Values;
        }

        //編輯表單：EditItemTemplate 或預設編輯器 (日期欄為 ASPxDateEdit)
        private void AddEditForm(int index) {
            object dataItem;
            if (index >= 0) dataItem = rows[index];
            else {
                //新增列：InitNewRow 給的值
                DataTable dt = new DataTable();
                foreach (DataColumn c in rows.Table.Columns) dt.Columns.Add(c.ColumnName, c.DataType);
                DataRow r = dt.NewRow();
                Hashtable newValues = ViewState["NewValues"] as Hashtable ?? new Hashtable();
                foreach (DictionaryEntry v in newValues) r[(string)v.Key] = v.Value;
                dt.Rows.Add(r);
                dataItem = dt.DefaultView[0];
            }
            TableRow tr = new TableRow();
            table.Rows.Add(tr);
            TableCell td = new TableCell { ColumnSpan = columns.Count };
            tr.Cells.Add(td);
            editError = new Label { ForeColor = Color.Red };
            td.Controls.Add(editError);
            Table form = new Table();
            td.Controls.Add(form);
            foreach (GridViewDataColumn dc in DataColumns) {
                TableRow fr = new TableRow();
                form.Rows.Add(fr);
                fr.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(dc.Caption) });
                TableCell ec = new TableCell();
                fr.Cells.Add(ec);
                if (dc.EditItemTemplate != null) {
                    editTemplates[dc] = Instantiate(dc.EditItemTemplate, dataItem, index, "edit_" + dc.FieldName, ec);
                    continue;
                }
                ASPxTextBox editor = dc is GridViewDataDateColumn ? new ASPxDateEdit() : new ASPxTextBox();
                editor.ID = "DXEditor_" + dc.FieldName;
                ec.Controls.Add(editor);
                editor.Value = DataBinder.Eval(dataItem, dc.FieldName);
                editors[dc] = editor;
                if (CellEditorInitialize != null) CellEditorInitialize(this, new ASPxGridViewEditorEventArgs(dc, editor));
            }
            td.Controls.Add(Command("更新", "UPDATE"));
            td.Controls.Add(Command("取消", "CANCEL"));
        }

        public void RaisePostBackEvent(string eventArgument) {
            string[] arg = eventArgument.Split('|');
            int index = arg.Length > 1 ? Convert.ToInt32(arg[1]) : -1;
            if (rows == null) DataBind();
            switch (arg[0]) {
                case "NEW":
                    ViewState["New"] = true;
                    ViewState["Edit"] = -1;
                    DataBind();
                    ASPxDataInitNewRowEventArgs ne = new ASPxDataInitNewRowEventArgs();
                    if (InitNewRow != null) InitNewRow(this, ne);
                    foreach (KeyValuePair<GridViewDataColumn, ASPxTextBox> ed in editors) {
                        if (ne.NewValues.Contains(ed.Key.FieldName)) ed.Value.Value = ne.NewValues[ed.Key.FieldName];
                    }
                    ViewState["NewValues"] = new Hashtable(ne.NewValues);
                    break;
                case "EDIT":
                    FocusedRowIndex = index;
                    if (StartRowEditing != null) StartRowEditing(this, new ASPxStartRowEditingEventArgs());
                    ViewState["New"] = false;
                    ViewState["Edit"] = index;
                    DataBind();
                    break;
                case "UPDATE":
                    if (UpdateEditingRow()) EndEdit();
                    break;
                case "CANCEL":
                    EndEdit();
                    break;
                case "DELETE":
                    FocusedRowIndex = index;
                    OrderedDictionary keys = new OrderedDictionary { { KeyFieldName, rows[index][KeyFieldName] } };
                    if (RowDeleting != null) RowDeleting(this, new ASPxDataDeletingEventArgs(keys));
                    // The callback returns true, which marks any data-source exception as handled,
                    // so the exception never propagates; in DevExpress it is raised unless a
                    // handler sets e.ExceptionHandled. The insert and update callbacks below
                    // behave the same way.
                    GetData().Delete(keys, null, (n, ex) => {
                        if (RowDeleted != null) RowDeleted(this, new ASPxDataDeletedEventArgs(ex));
                        return true;
                    });
                    DataBind();
                    break;
                case "EXPAND":
                    FocusedRowIndex = index;
                    ViewState["Expand"] = ExpandedRowIndex != index ? index : -1;
                    DataBind();
                    if (DetailRowExpandedChanged != null) DetailRowExpandedChanged(this, new ASPxGridViewDetailRowEventArgs(index));
                    break;
                case "HF":
                    openHeaderFilter = arg[2];
                    DataBind();
                    break;
                case "HFSET":
                    GridViewDataColumn dc = (GridViewDataColumn)columns[arg[2]];
                    ViewState["HF_" + dc.FieldName] = index < 0 ? null : FillHeaderFilter(dc)[index].Query;
                    FocusedRowIndex = -1;
                    DataBind();
                    break;
            }
        }

        //儲存：RowValidating → RowInserting / RowUpdating → 資料來源 → RowInserted / RowUpdated
        private bool UpdateEditingRow() {
            OrderedDictionary values = new OrderedDictionary();
            foreach (KeyValuePair<GridViewDataColumn, Control> t in editTemplates) {
                foreach (DictionaryEntry v in ((IBindableTemplate)t.Key.EditItemTemplate).ExtractValues(t.Value)) values[v.Key] = v.Value;
            }
            foreach (KeyValuePair<GridViewDataColumn, ASPxTextBox> ed in editors) values[ed.Key.FieldName] = ed.Value.Value;
            ASPxDataValidationEventArgs ve = new ASPxDataValidationEventArgs(values);
            if (RowValidating != null) RowValidating(this, ve);
            if (ve.Errors.Count > 0 || !string.IsNullOrEmpty(ve.RowError)) {
                editError.Text = HttpUtility.HtmlEncode(ve.RowError + " " + string.Join(" ", ve.Errors.Values));
                return false;
            }

            Exception error = null;
            if (IsNewRowEditing) {
                ASPxDataInsertingEventArgs ie = new ASPxDataInsertingEventArgs(values);
                if (RowInserting != null) RowInserting(this, ie);
                GetData().Insert(ie.NewValues, (n, ex) => {
                    error = ex;
                    if (RowInserted != null) RowInserted(this, new ASPxDataInsertedEventArgs(ex));
                    return true;
                });
            }
            else {
                ASPxDataUpdatingEventArgs ue = new ASPxDataUpdatingEventArgs(values);
                if (RowUpdating != null) RowUpdating(this, ue);
                OrderedDictionary keys = new OrderedDictionary { { KeyFieldName, rows[EditingRowVisibleIndex][KeyFieldName] } };
                GetData().Update(keys, ue.NewValues, null, (n, ex) => {
                    error = ex;
                    if (RowUpdated != null) RowUpdated(this, new ASPxDataUpdatedEventArgs(keys, ex));
                    return true;
                });
            }
            if (error != null) editError.Text = HttpUtility.HtmlEncode(error.Message);
            return error == null;
        }

        private void EndEdit() {
            ViewState["New"] = false;
            ViewState["Edit"] = -1;
            DataBind();
        }

        //每一資料列：HtmlRowCreated、HtmlRowPrepared、HtmlDataCellPrepared、CommandButtonInitialize
        protected override void OnPreRender(EventArgs e) {
            base.OnPreRender(e);
            // Only data rows raise HtmlRowCreated and HtmlRowPrepared here, while DevExpress also
            // raises them for header, group and other rows and tells them apart by e.RowType.
            for (int i = 0; i < dataRows.Count; i++) {
                ASPxGridViewTableRowEventArgs re = new ASPxGridViewTableRowEventArgs(dataRows[i], rows[i][KeyFieldName]);
                if (HtmlRowCreated != null) HtmlRowCreated(this, re);
                if (HtmlRowPrepared != null) HtmlRowPrepared(this, re);
                foreach (GridViewDataColumn dc in DataColumns) {
                    if (HtmlDataCellPrepared != null) HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs(dc, i, rows[i][dc.FieldName]));
                }
            }
            foreach (KeyValuePair<HyperLink, ASPxGridViewCommandButtonEventArgs> b in buttons) {
                if (CommandButtonInitialize != null) CommandButtonInitialize(this, b.Value);
                b.Key.Visible = b.Value.Visible;
            }
            // JSProperties reach the client only after a postback and only when EndCallback is
            // set, and every value is turned into a string. DevExpress sends them after each
            // callback as properties of the grid's client object and keeps numbers and booleans as
            // such.
            if (Page.IsPostBack && jsProperties.Count > 0 && !string.IsNullOrEmpty(clientSideEvents.EndCallback)) {
                string s = string.Join(",", jsProperties.Select(p => "\"" + p.Key + "\":\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(p.Value)) + "\""));
                Page.ClientScript.RegisterStartupScript(GetType(), UniqueID, "(" + clientSideEvents.EndCallback + ")({" + s + "}, {});", true);
            }
        }
    }
}
