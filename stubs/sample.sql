-- A few rows of the other modules' tables, so that the host can be tried.
INSERT INTO Employee (EmployeeID, Name) VALUES ('E100', 'Smith'), ('E200', 'Jones');
INSERT INTO AccountGroup (Code) VALUES ('G1'), ('G2');
INSERT INTO SubGroup (Code) VALUES ('S1');
INSERT INTO AccountClass (Code) VALUES ('RES'), ('COM');
INSERT INTO AccountArea (Code) VALUES ('NORTH');
INSERT INTO BillingCycle (Code) VALUES ('C01');
INSERT INTO BillType (BillType, Description, IsEnrollmentDefault) VALUES ('REG', 'Regular', true), ('BB', 'Budget', false);
INSERT INTO CorrespondenceProcessSetup (Name, CorrespondenceType) VALUES ('Removal warning letter', 'BPBSt'), ('Removal letter', 'BPBSn');
INSERT INTO Formula (EventName, Name, Expression) VALUES
	('BudgetedAmountFormula', 'AVG110', '[AverageBill] * 1.1'),
	('EnrollmentEligibilityFormula', 'GOODCREDIT', 'IIF([CreditRating] >= 600, 1, 0)');
INSERT INTO Account (AccountKey, AccountNumber, AccountStatus, AcctClass, BillingCycle, AcctGrp, AcctSubGrp, AcctArea, CreditRating, TotalBalance, PastDueBalance)
	OVERRIDING SYSTEM VALUE VALUES
	(1001, '1001-RES', 'A', 'RES', 'C01', 'G1', 'S1', 'NORTH', 700, 240.00, 0),
	(1002, '1002-RES', 'A', 'RES', 'C01', 'G1', 'S1', 'NORTH', 650, 80.00, 0),
	(1003, '1003-COM', 'I', 'COM', 'C01', 'G2', 'S1', 'NORTH', 500, 0, 0),
	(1004, '1004-RES', 'A', 'RES', 'C01', 'G1', 'S1', 'NORTH', 550, 900.00, 450.00);
INSERT INTO Bill (AccountKey, BillNumber, BillDate, Amount)
SELECT 1001, 'B1001-' || m, date_trunc('month', CURRENT_DATE)::date - (m || ' months')::interval, 100 + 10 * (m % 4)
FROM generate_series(1, 12) AS m;
INSERT INTO Bill (AccountKey, BillNumber, BillDate, Amount)
SELECT 1004, 'B1004-' || m, date_trunc('month', CURRENT_DATE)::date - (m || ' months')::interval, 150
FROM generate_series(1, 3) AS m;
-- A sample plan setup (expired, so that it is not offered to new sign ups) and two plans whose recent
-- bills were budget billed, so that the viewer and the review have something to show.
INSERT INTO BudgetBillingPlanSetup (Code, EffectiveDate, ExpireDate, NumberOfBillsToSum, Divisor, RecalculationFrequency, VarianceDistributionPeriod,
	HighVariancePercentage, HigherVariancePercentage, HighestVariancePercentage, LowVariancePercentage, LowerVariancePercentage, LowestVariancePercentage,
	HighBackground, HighText, HigherBackground, HigherText, HighestBackground, HighestText, LowBackground, LowText, LowerBackground, LowerText, LowestBackground, LowestText,
	RemovalWarningNoticeSetupKey, RemovalNoticeSetupKey)
VALUES ('STD', '2025-01-01', '2025-12-31', 12, 12, 12, 3, 125, 150, 200, 50, 25, 10,
	-30584, -16777215, -65536, -1, -7864320, -1, -7811841, -16777215, -16742145, -1, -16776961, -1, 2, 3);
INSERT INTO BudgetBillingPlan (BudgetBillingPlanKey, AccountKey, BudgetBillingPlanSetup, BillTypeKey, Status, PlanStartDate, BudgetedAmount, EnrolledBy, NextRecalculationDate)
	OVERRIDING SYSTEM VALUE VALUES
	(901, 1001, 'STD', 2, 'A', CURRENT_DATE - 200, 100, 'E100', CURRENT_DATE + 165),
	(902, 1004, 'STD', 2, 'A', CURRENT_DATE - 100, 100, 'E100', CURRENT_DATE + 265);
INSERT INTO BudgetedAmountHistory (BudgetBillingPlanKey, CalculationDate, BudgetedAmount) VALUES (901, CURRENT_DATE - 200, 100), (902, CURRENT_DATE - 100, 100);
UPDATE Bill SET BudgetBillingPlanKey = 901, BudgetedAmount = 100 WHERE AccountKey = 1001 AND BillDate > CURRENT_DATE - 200;
UPDATE Bill SET BudgetBillingPlanKey = 902, BudgetedAmount = 100 WHERE AccountKey = 1004;
