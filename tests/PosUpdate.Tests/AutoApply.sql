-- Batch 20 has started and 21 has ended, both due; 22 is not auto-applied and 23 was applied already.
INSERT INTO Product VALUES ('0000000000011', '0', 1, 'ON ITEM'), ('0000000000022', '0', 1, 'OFF ITEM');
INSERT INTO ProductPrice SELECT 'N', 1, Upc, 'A', 1.99, 1, 0, 0, 'seed' FROM Product;
INSERT INTO ProductPrice VALUES ('C', 1, '0000000000022', 'A', 0.50, 1, 0, 0, 'seed');
INSERT INTO ProductStore (Upc, StoreNumber, Posvalid) SELECT Upc, 1, 1 FROM Product;
INSERT INTO Register4680 (Upc, StoreNumber, Posdescription, AuthSale) SELECT Upc, 1, BrandItemDescription, 1 FROM Product;
INSERT INTO ProductBatchHeader (BatchId, Description, StartDate, EndDate, AutoApply, AutoApplyOnSentTime) VALUES
    (20, 'Starts', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '+1 day'), 1, NULL),
    (21, 'Ended', datetime('now', 'localtime', '-5 day'), datetime('now', 'localtime', '-2 day'), 1, datetime('now', 'localtime', '-5 day')),
    (22, 'Manual', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '-1 day'), 0, NULL),
    (23, 'Applied', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '+1 day'), 1, datetime('now', 'localtime', '-1 day'));
INSERT INTO ProductBatchDetail (BatchId, Upc, PriceMethod, Price, Multiple, MultiPriceGroup, PromoCode, ScanPrice) VALUES
    (20, '0000000000011', 'A', 1.49, 1, 0, 3, 1.49), (21, '0000000000022', 'A', 0.50, 1, 0, 4, 0.50);
