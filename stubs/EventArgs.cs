// DevExpress ASPxGridView 事件參數 (商業軟體，無法取得) 的替身：只有頁面用到的成員。
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView;

namespace DevExpress.Web.Data {
    public delegate void ASPxDataInitNewRowEventHandler(object sender, ASPxDataInitNewRowEventArgs e);
    public delegate void ASPxDataValidationEventHandler(object sender, ASPxDataValidationEventArgs e);
    public delegate void ASPxDataInsertingEventHandler(object sender, ASPxDataInsertingEventArgs e);
    public delegate void ASPxDataInsertedEventHandler(object sender, ASPxDataInsertedEventArgs e);
    public delegate void ASPxDataUpdatingEventHandler(object sender, ASPxDataUpdatingEventArgs e);
    public delegate void ASPxDataUpdatedEventHandler(object sender, ASPxDataUpdatedEventArgs e);
    public delegate void ASPxDataDeletingEventHandler(object sender, ASPxDataDeletingEventArgs e);
    public delegate void ASPxDataDeletedEventHandler(object sender, ASPxDataDeletedEventArgs e);
    public delegate void ASPxStartRowEditingEventHandler(object sender, ASPxStartRowEditingEventArgs e);

    public class ASPxDataInitNewRowEventArgs : EventArgs {
        private OrderedDictionary newValues = new OrderedDictionary();
        public OrderedDictionary NewValues { get { return newValues; } }
    }

    public class ASPxDataValidationEventArgs : EventArgs {
        private Dictionary<GridViewColumn, string> errors = new Dictionary<GridViewColumn, string>();

        public ASPxDataValidationEventArgs(OrderedDictionary newValues) {
            NewValues = newValues;
        }

        public OrderedDictionary NewValues { get; private set; }
        public Dictionary<GridViewColumn, string> Errors { get { return errors; } }
        public string RowError { get; set; }
    }

    /// <summary>
    /// There is no Cancel property, so a RowInserting or RowUpdating handler cannot stop the
    /// data-source call, unlike DevExpress, where setting e.Cancel skips it.
    /// </summary>
    public class ASPxDataInsertingEventArgs : EventArgs {
        public ASPxDataInsertingEventArgs(OrderedDictionary newValues) {
            NewValues = newValues;
        }

        public OrderedDictionary NewValues { get; private set; }
    }

    /// <summary>
    /// Keys and OldValues are absent, unlike DevExpress, so only NewValues is carried.
    /// </summary>
    public class ASPxDataUpdatingEventArgs : ASPxDataInsertingEventArgs {
        public ASPxDataUpdatingEventArgs(OrderedDictionary newValues) : base(newValues) { }
    }

    public class ASPxDataDeletingEventArgs : EventArgs {
        public ASPxDataDeletingEventArgs(OrderedDictionary keys) {
            Keys = keys;
        }

        public OrderedDictionary Keys { get; private set; }
    }

    //資料來源執行後的例外
    public class ASPxDataBaseUpdatedEventArgs : EventArgs {
        public ASPxDataBaseUpdatedEventArgs(Exception exception) {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class ASPxDataInsertedEventArgs : ASPxDataBaseUpdatedEventArgs {
        public ASPxDataInsertedEventArgs(Exception exception) : base(exception) { }
    }

    public class ASPxDataUpdatedEventArgs : ASPxDataBaseUpdatedEventArgs {
        public ASPxDataUpdatedEventArgs(OrderedDictionary keys, Exception exception) : base(exception) {
            Keys = keys;
        }

        public OrderedDictionary Keys { get; private set; }
    }

    public class ASPxDataDeletedEventArgs : ASPxDataBaseUpdatedEventArgs {
        public ASPxDataDeletedEventArgs(Exception exception) : base(exception) { }
    }

    public class ASPxStartRowEditingEventArgs : EventArgs {
    }
}

namespace DevExpress.Web.ASPxGridView {
    public delegate void ASPxGridViewEditorEventHandler(object sender, ASPxGridViewEditorEventArgs e);
    public delegate void ASPxGridViewDetailRowEventHandler(object sender, ASPxGridViewDetailRowEventArgs e);
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);
    public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);
    public delegate void ASPxGridViewCommandButtonEventHandler(object sender, ASPxGridViewCommandButtonEventArgs e);
    public delegate void ASPxGridViewHeaderFilterEventHandler(object sender, ASPxGridViewHeaderFilterEventArgs e);

    public class ASPxGridViewEditorEventArgs : EventArgs {
        public ASPxGridViewEditorEventArgs(GridViewDataColumn column, ASPxTextBox editor) {
            Column = column;
            Editor = editor;
        }

        public GridViewDataColumn Column { get; private set; }
        public ASPxTextBox Editor { get; private set; }
    }

    public class ASPxGridViewDetailRowEventArgs : EventArgs {
        public ASPxGridViewDetailRowEventArgs(int visibleIndex) {
            VisibleIndex = visibleIndex;
        }

        public int VisibleIndex { get; private set; }
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs {
        public ASPxGridViewTableRowEventArgs(TableRow row, object keyValue) {
            Row = row;
            KeyValue = keyValue;
        }

        public TableRow Row { get; private set; }
        /// <summary>
        /// Always Data in this stub, since the grid raises row events only for data rows, whereas
        /// DevExpress reports the actual row type.
        /// </summary>
        public GridViewRowType RowType { get { return GridViewRowType.Data; } }
        public object KeyValue { get; private set; }
    }

    /// <summary>
    /// There is no Cell property, unlike DevExpress, so a handler gets only the column, the index
    /// and the value.
    /// </summary>
    public class ASPxGridViewTableDataCellEventArgs : EventArgs {
        public ASPxGridViewTableDataCellEventArgs(GridViewDataColumn dataColumn, int visibleIndex, object cellValue) {
            DataColumn = dataColumn;
            VisibleIndex = visibleIndex;
            CellValue = cellValue;
        }

        public GridViewDataColumn DataColumn { get; private set; }
        public int VisibleIndex { get; private set; }
        public object CellValue { get; private set; }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs {
        public ASPxGridViewCommandButtonEventArgs(ColumnCommandButtonType buttonType, int visibleIndex) {
            ButtonType = buttonType;
            VisibleIndex = visibleIndex;
            Visible = true;
        }

        public ColumnCommandButtonType ButtonType { get; private set; }
        public int VisibleIndex { get; private set; }
        public bool Visible { get; set; }
    }

    //標題篩選的一個值：顯示文字與篩選條件 (DataView RowFilter 語法)
    public class ASPxGridViewHeaderFilterValue {
        public string DisplayText { get; set; }
        public string Query { get; set; }
    }

    public class ASPxGridViewHeaderFilterEventArgs : EventArgs {
        private List<ASPxGridViewHeaderFilterValue> values = new List<ASPxGridViewHeaderFilterValue>();

        public ASPxGridViewHeaderFilterEventArgs(GridViewDataColumn column) {
            Column = column;
        }

        public GridViewDataColumn Column { get; private set; }
        public List<ASPxGridViewHeaderFilterValue> Values { get { return values; } }

        /// <summary>
        /// The value argument is ignored in this stub, while DevExpress keeps it alongside the
        /// display text and the query.
        /// </summary>
        public void AddValue(string displayText, string value, string query) {
            values.Add(new ASPxGridViewHeaderFilterValue { DisplayText = displayText, Query = query });
        }
    }
}
