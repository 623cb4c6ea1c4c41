-- Products for the send tests; every product gets a normal price, a store row and a register row, then the
-- cases change them. Upc 0000000000066 and 0000000000067 are not on file.
INSERT INTO Product VALUES ('0000000000011', '0', 1, 'NORMAL'), ('0000000000022', '0', 1, 'IN BATCH'),
    ('0000000000033', '0', 1, 'METHOD D'), ('0000000000044', '0', 1, 'METHOD E'), ('0020000000055', '0', 1, 'RANDOM WEIGHT'),
    ('0000000000077', '0', 1, 'NOT POS VALID'), ('0000000000088', '0', 1, 'Model Upc'), ('0000000000099', '0', 1, 'NO REGISTER'),
    ('0000000000100', '0', 1, 'NO PRICE'), ('0000000000111', '0', 1, 'COUPON AND LINK'), ('0000000000123', '0', 1, 'LINKED'),
    ('0000000000900', '6', 1, 'COUPON'), ('0000000000901', '6', 1, 'CHAINED COUPON'), ('0000000000133', '0', 1, 'DEPOSIT LINK'),
    ('0000000000134', '1', 1, 'DEPOSIT'), ('0000000000144', '0', 1, 'DEPOSIT NOT ON FILE'), ('0000000000155', '0', 1, 'BAD DEPOSIT'),
    ('0000000000166', '0', 1, 'DISCOUNT OFF'), ('0000000000177', '0', 1, 'DISCOUNT BACK'), ('0000000000188', '0', 1, 'LEGACY');
INSERT INTO ProductPrice SELECT 'N', 1, Upc, 'A', 1.99, 1, 0, 0, 'seed' FROM Product;
INSERT INTO ProductStore (Upc, StoreNumber, Posvalid, Wic, TaxA, QtyOnOrder) SELECT Upc, 1, 1, 0, 1, 0 FROM Product;
INSERT INTO Register4680 (Upc, StoreNumber, Posdescription, LinkCode, UserData1, UserData2, ItemLinkToDeposit, Discountable, AuthSale)
    SELECT Upc, 1, BrandItemDescription, 0, 5, 0, 0, 1, 1 FROM Product;

UPDATE ProductPrice SET PriceMethod = 'D', Price = 2.00, DealPrice = 1.50 WHERE Upc = '0000000000033';
UPDATE ProductPrice SET PriceMethod = 'E', Price = 3.00, DealPrice = 2.50 WHERE Upc = '0000000000044';
UPDATE ProductPrice SET Price = 10.00, DealQty = 3 WHERE Upc = '0020000000055';
UPDATE ProductStore SET Wic = 1 WHERE Upc = '0000000000022';
UPDATE ProductStore SET Posvalid = 0 WHERE Upc = '0000000000077';
DELETE FROM Register4680 WHERE Upc = '0000000000099';
DELETE FROM ProductPrice WHERE Upc = '0000000000100';
UPDATE Register4680 SET LinkCode = 123 WHERE Upc = '0000000000111';
UPDATE Register4680 SET LinkCode = 901 WHERE Upc = '0000000000900';
UPDATE Register4680 SET ItemLinkToDeposit = 1, UserData2 = 134 WHERE Upc = '0000000000133';
UPDATE Register4680 SET ItemLinkToDeposit = 1, UserData2 = 999 WHERE Upc = '0000000000144';
UPDATE Register4680 SET ItemLinkToDeposit = 1 WHERE Upc = '0000000000155';
UPDATE Register4680 SET Discountable = 0 WHERE Upc IN ('0000000000177', '0000000000188');

-- Batches 10 and 11 run; 12 runs and controls discountable; 13 controlled discountable and has ended.
INSERT INTO ProductBatchHeader (BatchId, Description, StartDate, EndDate, AutoApply, BatchDiscountable, ShowInProcessItemUpdates) VALUES
    (10, 'Cheaper', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '+1 day'), 0, NULL, NULL),
    (11, 'Dearer', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '+1 day'), 0, NULL, NULL),
    (12, 'Control on', datetime('now', 'localtime', '-1 day'), datetime('now', 'localtime', '+1 day'), 0, 1, 1),
    (13, 'Control ended', datetime('now', 'localtime', '-5 day'), datetime('now', 'localtime', '-2 day'), 0, 1, 1);
INSERT INTO ProductBatchDetail (BatchId, Upc, PriceMethod, Price, Multiple, DealPrice, MultiPriceGroup, PromoCode, CouponUpc, ScanPrice) VALUES
    (10, '0000000000022', 'A', 0.89, 1, NULL, 0, 7, NULL, 0.89), (11, '0000000000022', 'A', 0.99, 1, NULL, 0, 8, NULL, 0.99),
    (10, '0000000000077', 'A', 0.89, 1, NULL, 0, 7, NULL, 0.89), (10, '0000000000111', 'A', 1.00, 1, NULL, 0, 7, '0000000000900', 1.00),
    (12, '0000000000166', 'A', 1.25, 1, NULL, 0, 9, NULL, 1.25), (13, '0000000000177', 'A', 1.25, 1, NULL, 0, 9, NULL, 1.25),
    (13, '0000000000188', 'A', 1.25, 1, NULL, 0, 9, NULL, 1.25);
INSERT INTO ProductBatchDetailStore VALUES (13, 1, '0000000000177', 1);

INSERT INTO PosQueueHeader (HeaderKey, Source, LoginName) VALUES (1, 'Test', 'tester');
INSERT INTO PosQueueItem (HeaderKey, Upc, Batchid) VALUES (1, '0000000000011', NULL), (1, '0000000000022', 11),
    (1, '0000000000033', NULL), (1, '0000000000044', NULL), (1, '0020000000055', NULL), (1, '0000000000066', NULL),
    (1, '0000000000067', NULL), (1, '0000000000077', 10), (1, '0000000000088', NULL), (1, '0000000000099', NULL),
    (1, '0000000000100', NULL), (1, '0000000000111', 10), (1, '0000000000133', NULL), (1, '0000000000144', NULL),
    (1, '0000000000155', NULL), (1, '0000000000166', 12), (1, '0000000000177', 13), (1, '0000000000188', 13);
