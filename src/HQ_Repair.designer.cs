//------------------------------------------------------------------------------
// HQ_Repair.aspx 的控制項欄位
//------------------------------------------------------------------------------

public partial class HQ_Repair {
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit deBEGDT;
    protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit deENDDT;
    protected global::DevExpress.Web.ASPxEditors.ASPxComboBox cbSTORE_NO;
    protected global::System.Web.UI.WebControls.EntityDataSource edsHQ_REPAIR;
    protected global::System.Web.UI.WebControls.EntityDataSource edsPOS_storedat;
    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
    protected global::System.Web.UI.WebControls.SqlDataSource sdsHQ_Repair;
    protected global::DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1;
    protected global::DevExpress.Web.ASPxGridView.Export.ASPxGridViewExporter ASPxGridViewExporter1;
}
