<%@ Page Language="C#" AutoEventWireup="true" Inherits="HQ_Repair" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>門市報修</title>
    <script type="text/javascript">
        //附件上傳視窗
        function showUpload(show) {
            document.getElementById('ASPxPopupControl1').style.display = show ? 'block' : 'none';
        }
        //關閉時，上傳的檔名放進第一個空的附件欄
        function closeUpload() {
            var tb1 = document.getElementById('ASPxTextBox1');
            for (var i = 1; tb1.value && i <= 5; i++) {
                var tb = document.querySelector('input[id$="tbFILES' + i + '"]');
                if (tb && !tb.value) { tb.value = tb1.value; break; }
            }
            tb1.value = '';
            showUpload(false);
        }
        window.addEventListener('load', function () {
            if (document.getElementById('ASPxTextBox1').value) showUpload(true);
        });
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h2>門市報修</h2>
        報修日期 <dx:ASPxDateEdit ID="deBEGDT" runat="server" /> ~ <dx:ASPxDateEdit ID="deENDDT" runat="server" />
        報修門市 <dx:ASPxComboBox ID="cbSTORE_NO" runat="server" DataSourceID="edsPOS_storedat" DataTextField="NO_STORE" DataValueField="NO_STORE" />
        <asp:Button ID="btnQUERY" runat="server" Text="查詢" OnClick="btnQUERY_Click" />
        <asp:Button ID="btnEXPORT" runat="server" Text="匯出" OnClick="btnEXPORT_Click" />
        <br /><br />

        <dx:ASPxGridView ID="ASPxGridView1" runat="server" DataSourceID="edsHQ_REPAIR" KeyFieldName="MsgId"
            OnCellEditorInitialize="ASPxGridView1_CellEditorInitialize" OnInitNewRow="ASPxGridView1_InitNewRow"
            OnRowValidating="ASPxGridView1_RowValidating" OnStartRowEditing="ASPxGridView1_StartRowEditing"
            OnRowInserting="ASPxGridView1_RowInserting" OnRowInserted="ASPxGridView1_RowInserted"
            OnRowUpdating="ASPxGridView1_RowUpdating" OnRowUpdated="ASPxGridView1_RowUpdated"
            OnRowDeleting="ASPxGridView1_RowDeleting" OnRowDeleted="ASPxGridView1_RowDeleted"
            OnDetailRowExpandedChanged="ASPxGridView1_DetailRowExpandedChanged" OnHtmlRowCreated="ASPxGridView1_HtmlRowCreated"
            OnHtmlRowPrepared="ASPxGridView1_HtmlRowPrepared" OnHtmlDataCellPrepared="ASPxGridView1_HtmlDataCellPrepared"
            OnCommandButtonInitialize="ASPxGridView1_CommandButtonInitialize" OnHeaderFilterFillItems="ASPxGridView1_HeaderFilterFillItems">
            <ClientSideEvents EndCallback="function(s, e) { if (s.cpUpdatedMessage) { alert(s.cpUpdatedMessage); delete s.cpUpdatedMessage; } }" />
            <Columns>
                <dx:GridViewCommandColumn ShowNewButton="true" ShowEditButton="true" ShowDeleteButton="true" />
                <dx:GridViewDataTextColumn FieldName="RP_UID" Caption="報修編號" />
                <dx:GridViewDataDateColumn FieldName="CREATE_DT" Caption="報修日期" />
                <dx:GridViewDataTextColumn FieldName="NO_STORE" Caption="報修門市">
                    <DataItemTemplate><dx:ASPxLabel ID="labNO_STORE" runat="server" /></DataItemTemplate>
                    <EditItemTemplate>
                        <dx:ASPxComboBox ID="cbNO_STORE" runat="server" DataSourceID="edsPOS_storedat" DataTextField="NM_STORE" DataValueField="NO_STORE" Value='<%# Bind("NO_STORE") %>' />
                    </EditItemTemplate>
                </dx:GridViewDataTextColumn>
                <dx:GridViewDataTextColumn FieldName="RP_TYPE" Caption="問題分類" Settings-AllowHeaderFilter="true">
                    <DataItemTemplate><dx:ASPxLabel ID="labRP_TYPE" runat="server" /></DataItemTemplate>
                    <EditItemTemplate>
                        <dx:ASPxComboBox ID="cbRP_TYPE" runat="server" DataSourceID="edsSYS_repairptype" DataTextField="CLASS_NAME" DataValueField="CLASS_NO" Value='<%# Bind("RP_TYPE") %>' />
                    </EditItemTemplate>
                </dx:GridViewDataTextColumn>
                <dx:GridViewDataTextColumn FieldName="RP_CONTENT" Caption="報修問題" />
                <dx:GridViewDataTextColumn FieldName="RP_DESC" Caption="處理說明" />
                <dx:GridViewDataTextColumn FieldName="RP_STATUS" Caption="報修狀態" Settings-AllowHeaderFilter="true">
                    <EditItemTemplate>
                        <dx:ASPxComboBox ID="cbRP_STATUS" runat="server" Value='<%# Bind("RP_STATUS") %>'>
                            <asp:ListItem Text="提出" Value="提出" />
                            <asp:ListItem Text="處理中" Value="處理中" />
                            <asp:ListItem Text="已處理" Value="已處理" />
                            <asp:ListItem Text="已結案" Value="已結案" />
                        </dx:ASPxComboBox>
                    </EditItemTemplate>
                </dx:GridViewDataTextColumn>
                <dx:GridViewDataTextColumn FieldName="RP_FACTORY" Caption="原廠名稱" Settings-AllowHeaderFilter="true">
                    <EditItemTemplate>
                        <dx:ASPxComboBox ID="cbRP_FACTORY" runat="server" DataSourceID="edsSYS_factory" DataTextField="UNIT_NAME" DataValueField="UNIT_NAME" Value='<%# Bind("RP_FACTORY") %>' />
                    </EditItemTemplate>
                </dx:GridViewDataTextColumn>
                <dx:GridViewDataDateColumn FieldName="RP_EXPIRY" Caption="維修期限" />
                <dx:GridViewDataTextColumn FieldName="FILES" Caption="訊息檔案">
                    <DataItemTemplate><dx:ASPxLabel ID="labFILES" runat="server" /></DataItemTemplate>
                    <EditItemTemplate>
                        <asp:Panel ID="pnlFILES" runat="server">
                            <dx:ASPxTextBox ID="tbFILES1" runat="server" Text='<%# GetFiles("tbFILES1") %>' />
                            <dx:ASPxTextBox ID="tbFILES2" runat="server" Text='<%# GetFiles("tbFILES2") %>' />
                            <dx:ASPxTextBox ID="tbFILES3" runat="server" Text='<%# GetFiles("tbFILES3") %>' />
                            <dx:ASPxTextBox ID="tbFILES4" runat="server" Text='<%# GetFiles("tbFILES4") %>' />
                            <dx:ASPxTextBox ID="tbFILES5" runat="server" Text='<%# GetFiles("tbFILES5") %>' />
                        </asp:Panel>
                        <a href="javascript:showUpload(true)">上傳附件</a>
                    </EditItemTemplate>
                </dx:GridViewDataTextColumn>
                <dx:GridViewDataTextColumn FieldName="CREATE_ID" Caption="報修人" />
            </Columns>
            <Templates>
                <DetailRow>
                    <dx:ASPxPanel ID="expandFILES" runat="server" />
                    <dx:ASPxLabel ID="expandMesg" runat="server" Text="沒有附件" />
                </DetailRow>
            </Templates>
        </dx:ASPxGridView>
        <dx:ASPxGridViewExporter ID="ASPxGridViewExporter1" runat="server" GridViewID="ASPxGridView1" OnRenderBrick="ASPxGridViewExporter1_RenderBrick" />

        <dx:ASPxPopupControl ID="ASPxPopupControl1" runat="server" style="display:none; border:1px solid gray; padding:8px; margin-top:8px">
            <b>附件上傳</b><br />
            <asp:FileUpload ID="FileUpload1" runat="server" />
            <asp:Button ID="btnFileUpload" runat="server" Text="上傳" OnClick="btnFileUpload_Click" />
            <dx:ASPxTextBox ID="ASPxTextBox1" runat="server" />
            <input type="button" value="關閉" onclick="closeUpload()" />
        </dx:ASPxPopupControl>

        <asp:EntityDataSource ID="edsHQ_REPAIR" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities"
            EntitySetName="HQ_Repair" OrderBy="it.CREATE_DT" EnableInsert="true" EnableUpdate="true" EnableDelete="true" />
        <asp:EntityDataSource ID="edsPOS_storedat" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities"
            EntitySetName="POS_storedat" OrderBy="it.NO_STORE" />
        <asp:EntityDataSource ID="edsSYS_repairptype" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities"
            EntitySetName="SYS_repairptype" OrderBy="it.CLASS_NO" />
        <asp:EntityDataSource ID="edsSYS_factory" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities"
            EntitySetName="SYS_factory" OrderBy="it.UNIT_NAME" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" EnableViewState="false" ConnectionString="<%$ ConnectionStrings:NEWPMSEntities %>" ProviderName="MySqlConnector" />
        <asp:SqlDataSource ID="sdsHQ_Repair" runat="server" EnableViewState="false" ConnectionString="<%$ ConnectionStrings:NEWPMSEntities %>" ProviderName="MySqlConnector"
            SelectCommand="select MsgId from dbo.HQ_Repair where NO_STORE = @NO_STORE and cast(CREATE_DT as date) between @BEGDT and @ENDDT" />
    </form>
</body>
</html>
