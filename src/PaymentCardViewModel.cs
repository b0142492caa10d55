/*
 * Wraps a PaymentCard for binding and forwards card removal to the IPaymentCardService that
 * Xamarin.Forms DependencyService resolves at construction.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorneNor.Shared
{
	public class PaymentCardViewModel : BaseViewModel
	{
		/// <summary>
		/// Unknown is the enum default, so AddResult reads Unknown until something sets it.
		/// </summary>
		public enum CardAddResult { Unknown = default(int), Added, Cancelled }

		private CardAddResult cardAddResult;
		public CardAddResult AddResult { get { return cardAddResult; }
			set { SetProperty(ref cardAddResult, value); }
		}

		PaymentCard card = new PaymentCard();
		public PaymentCard Card { get { return card; } 
			set { SetProperty (ref card, value, onChanged: () => { OnPropertyChanged("Card"); }); }
		}

		IPaymentCardService svc;
		public PaymentCardViewModel(PaymentCard card)
		{
			Card = card;
			svc = DependencyService.Get<IPaymentCardService>();
		}

		public Task RemovePaymentCard()
		{
			// The service task is returned as a plain Task, so callers get no PaymentInfo back.
			return svc.Remove();
		}
	}
}
