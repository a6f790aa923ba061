/*
 * Creates shipping cartons with SSCC-style identifiers and reads them back. Each carton takes the
 * next value of the "CARTONNO" counter as its number. That number and the configured company
 * prefix form a 17-digit body, which gets a check digit. The result is stored both as a readable
 * SSCC and as a barcode string in OSTDEF_CARTONS, keyed by order and delivery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using DrateVex.DbAdapter;

namespace DrateVex.ModelAdapter
{
	class CartonAdapter : BaseAdapter
	{
		internal CartonAdapter(IDbAdapter adapter) : base(adapter) { }

		internal long GenerateCartonNumber()
		{
			return GetCounter("CARTONNO");

		}

		/// <summary>
		/// Weights digits 3,1,3,… starting from the rightmost one. For "12": 2*3 + 1*1 = 7, and
		/// (1000-7)%10 = 3, giving '3'. A 17-digit body sums to at most 315, so 1000 minus the sum
		/// stays positive.
		/// </summary>
		private char CalculateCheckDigit(string val)
		{
			int factor = 3;
			int sum = 0;
			for (int i = val.Length; i > 0; i--)
			{
				sum += (val[i - 1] - '0') * factor;
				factor = 4 - factor;
			}

			char checkDigit = (char)((1000 - (sum)) % 10);
			checkDigit += '0';

			return checkDigit;
		}

		public long GenerateCarton(string order, int delivery)
		{
			// D8 and D9 pad with zeros but never truncate. A prefix over 8 digits or a counter
			// over 9 digits lengthens the body beyond 17 digits.
			long prefix = DrateVex.Common.Util.ParseNumber(DrateVex.Config.ProgramSettings.Instance.SSCC_CompanyPrefix, 0);

			long cartonNo = GenerateCartonNumber();

			char checkDigit = CalculateCheckDigit(String.Format("{0:D8}{1:D9}", prefix, cartonNo));

			string sscc = String.Format("(00) {0:D8} {1:D9} {2}", prefix, cartonNo, checkDigit);
			string barcode = String.Format("&C;&1;00{0:D8}{1:D9}{2}", prefix, cartonNo, checkDigit);

			this.Adapter.ExecuteNonQuery("INSERT INTO OSTDEF_CARTONS(ID,SSCC,BARCODE,ORDERNO,DELIVERYNO ) " +
				"VALUES(@id,@sscc,@bc, @order,@delivery) ",
				CreateParameter("@id", cartonNo),
				CreateParameter("@sscc", sscc),
				CreateParameter("@bc", barcode),
				CreateParameter("@order", order),
				CreateParameter("@delivery", delivery)
			);

			return cartonNo;
		}

		/// <summary>
		/// Each carton draws its own counter value and is inserted on its own. A quantity of zero
		/// or less returns an empty array.
		/// </summary>
		public long[] GenerateCartons(string order, int delivery, int quantity)
		{
			var cartons = new List<long>();

			for (int i = 0; i < quantity; i++)
			{
				cartons.Add(GenerateCarton(order, delivery));
			}

			return cartons.ToArray();
		}

		public DataTable GetOrderCartons(string order, int delivery)
		{
			return Adapter.ReadIntoTable("cartons",
				"select * from OSTDEF_CARTONS where orderno=@order and deliveryno=@del",
				CreateParameter("@order", order),
				CreateParameter("@del", delivery)
			);

		}

		public DataTable GetOrderCartons(long[] cartons)
		{
			// The IDs are built into the IN list as text by JoinCommaValues rather than passed as
			// parameters.
			var sql = "select * from OSTDEF_CARTONS where ID in (" + Utility.DbUtil.JoinCommaValues(cartons) + ")";
			return Adapter.ReadIntoTable("cartons", sql);

		}

		/// <summary>
		/// Runs the same query as GetOrderCartons but maps the rows onto Carton objects instead of
		/// a DataTable.
		/// </summary>
		public DrateVex.Model.Carton[] GetOrderCartons2(string order, int delivery)
		{
			return Adapter.PopulateData<DrateVex.Model.Carton>(
				"select * from OSTDEF_CARTONS where orderno=@order and deliveryno=@del",
				CreateParameter("@order", order),
				CreateParameter("@del", delivery)
			);

		}

	}
}
