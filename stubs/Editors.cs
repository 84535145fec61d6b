// DevExpress ASP.NET 編輯器 (商業軟體，無法取得) 的替身：只有頁面用到的成員，
// 以做同樣工作的 System.Web.UI.WebControls 控制項為基礎，輸出一般 HTML。
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors {
    public class ASPxTextBox : TextBox {
        //編輯值：空白為 null
        public virtual object Value {
            get { return Text.Length == 0 ? null : Text; }
            set { Text = value == null || value == DBNull.Value ? "" : value.ToString(); }
        }
    }

    public class ASPxDateEdit : ASPxTextBox {
        public DateTime MinDate { get; set; }
        public DateTime MaxDate { get; set; }

        private DateTime date;                  //含時間的值，文字只顯示日期

        public DateTime Date {
            get {
                DateTime d;
                if (!DateTime.TryParse(Text, out d)) return DateTime.MinValue;
                return d == date.Date ? date : d;
            }
            set {
                date = value;
                Text = value.ToString("yyyy-MM-dd");
            }
        }

        public override object Value {
            get { return Text.Length == 0 ? null : (object)Date; }
            set { if (value == null || value == DBNull.Value) Text = ""; else Date = Convert.ToDateTime(value); }
        }

        //使用者輸入：超出 MinDate / MaxDate 或不是日期時為空白
        protected override bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection) {
            DateTime d;
            string posted = postCollection[postDataKey];
            if (!DateTime.TryParse(posted, out d) || (MinDate != DateTime.MinValue && d < MinDate) || (MaxDate != DateTime.MinValue && d > MaxDate)) {
                postCollection = new System.Collections.Specialized.NameValueCollection(postCollection);
                postCollection[postDataKey] = "";
            }
            return base.LoadPostData(postDataKey, postCollection);
        }

        protected override void Render(HtmlTextWriter writer) {
            Page.ClientScript.RegisterForEventValidation(UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (MinDate != DateTime.MinValue) writer.AddAttribute("min", MinDate.ToString("yyyy-MM-dd"));
            if (MaxDate != DateTime.MinValue) writer.AddAttribute("max", MaxDate.ToString("yyyy-MM-dd"));
            if (ReadOnly) writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            if (!BackColor.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, System.Drawing.ColorTranslator.ToHtml(BackColor));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }

    public class ASPxComboBox : DropDownList {
        private object cachedValue;

        public bool ReadOnly { get; set; }

        //選取項目的值；設定時選取同值的項目，尚未繫結時先記下
        public object Value {
            get { return SelectedItem == null ? null : SelectedItem.Value; }
            set {
                cachedValue = value;
                if (Items.Count > 0) SelectValue();
            }
        }

        private void SelectValue() {
            ListItem item = Items.FindByValue(cachedValue == null ? "" : cachedValue.ToString());
            if (item != null) base.SelectedIndex = Items.IndexOf(item);
            cachedValue = null;
        }

        //未繫結前讀取時先繫結資料
        public override int SelectedIndex {
            get { EnsureDataBound(); return base.SelectedIndex; }
            set { EnsureDataBound(); base.SelectedIndex = value; }
        }

        public override string Text {
            get { EnsureDataBound(); return base.Text; }
        }

        protected override void PerformDataBinding(System.Collections.IEnumerable dataSource) {
            base.PerformDataBinding(dataSource);
            if (cachedValue != null) SelectValue();
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer) {
            // ReadOnly renders the select as disabled, so the browser does not post its value
            // back; DevExpress's read-only combo box is not rendered disabled.
            if (ReadOnly || !IsEnabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            base.AddAttributesToRender(writer);
        }
    }

    public class ASPxLabel : Label {
    }

    public class ASPxHyperLink : HyperLink {
        /// <summary>
        /// Stored but never used in rendering, unlike DevExpress, which builds this postfix into
        /// the control's CSS class names.
        /// </summary>
        public string CssPostfix { get; set; }
    }
}

namespace DevExpress.Web.ASPxPanel {
    public class ASPxPanel : Panel {
    }
}

namespace DevExpress.Web.ASPxPopupControl {
    //彈出視窗：一般的 div
    public class ASPxPopupControl : Panel {
    }
}
