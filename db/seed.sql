-- 開始使用所需的最少資料
INSERT INTO POS_storedat VALUES ('S001', '台北門市'), ('S002', '台中門市');
INSERT INTO SYS_repairptype VALUES ('A01', '水電'), ('A02', '冷氣空調'), ('A03', '收銀設備');
INSERT INTO SYS_factory VALUES ('大同'), ('日立');
INSERT INTO SYS_procdat VALUES ('HQ_Repair', '門市報修');
-- hq: 總部 (NO_STORE 不是門市)；store1: 台北門市；guest: 沒有 HQ_Repair 權限
INSERT INTO SYS_userdat (MsgId, USER_ID, USER_PASSWD, USER_NAME, USER_PREM, NO_STORE, CANCEL, Client_ID, CREATE_ID, CREATE_DT) VALUES
    ('U1', 'hq', 'hq123', '總部人員', 1, 'HQ', 'N', '', 'admin', NOW()),
    ('U2', 'store1', 'store123', '台北店長', 1, 'S001', 'N', 'LINE01', 'admin', NOW()),
    ('U3', 'guest', 'guest123', '訪客', 1, 'S002', 'N', '', 'admin', NOW());
INSERT INTO SYS_usermenu VALUES ('hq', 'HQ_Repair'), ('store1', 'HQ_Repair');
INSERT INTO LINE_clientdoc_d VALUES ('L1', 'LINE01', 'HQ_Repair', '門市報修', '新增,修改,刪除', 'admin', NOW());
INSERT INTO LineNotify VALUES ('TOKEN-STORE1', 'CODE-STORE1', 'LINE01', 'store1', NOW());
