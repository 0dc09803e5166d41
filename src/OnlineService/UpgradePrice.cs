/*
 * Carries one plan's upgrade price, set once through the constructor: the numeric amount and
 * currency code plus a display-ready formatted string.
 */
namespace BackItUp.OnlineService
{
	public class UpgradePrice
	{
		public UpgradePrice(int planId, float amount, string currency, string formatted)
		{
			PlanId    = planId;
			Amount    = amount;
			Currency  = currency;
			Formatted = formatted;
		}

		public int PlanId {
			get;
			private set;
		}

		public float Amount {
			get;
			private set;
		}

		public string Currency {
			get;
			private set;
		}

		public string Formatted {
			get;
			private set;
		}
	}
}
