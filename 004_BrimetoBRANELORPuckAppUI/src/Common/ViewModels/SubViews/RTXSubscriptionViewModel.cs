/*
 * Holds the RTX subscription details shown in a subscription table: the type, the start and end
 * dates, and any exemption. It derives from MvxViewModel directly and takes no navigation service.
 * Setters raise notifications for the raw value and for the derived display strings.
 * SubscriptionName combines the type name with the exemption text. SubscriptionHasExpired is
 * worked out against today's UTC date each time it is read.
 */
using System;
using System.Linq.Expressions;
using MvvmCross.ViewModels;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Log = Brimeto.Logging.Log;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class RTXSubscriptionViewModel : MvxViewModel
    {
        #region Constructor

        public RTXSubscriptionViewModel()
        {
        }
        #endregion

        #region Subscription Table Headers
        public string SubscriptionTypeHeader
        {
            get { return Vernacular.Catalog.GetString("Type"); }
        }
        public string SubscriptionStartDateHeader
        {
            get { return Vernacular.Catalog.GetString("Start Date"); }
        }
        public string SubscriptionEndDateHeader
        {
            get { return Vernacular.Catalog.GetString("End Date"); }
        }
        #endregion

        #region Subscription Properties
        private RTXSubscriptionType _subscriptionType;
        private DateTime _subscriptionStartDate;
        private DateTime _subscriptionEndDate;
        private RTXExemptionType _subscriptionExemption;

        public RTXSubscriptionType SubscriptionType
        {
            get { return _subscriptionType; }
            set
            {
                _subscriptionType = value;
                RaisePropertyChanged(() => SubscriptionType);
                // The display name is built from the type, so it is notified together with it.
                RaisePropertyChanged(() => SubscriptionName);
            }
        }

        public string SubscriptionName
        {
            get
            {
                string typeString = "";
                // Each known type maps to a fixed, untranslated name. None, and any unlisted
                // value, map to the translated "None".
                switch (SubscriptionType)
                {
                    case RTXSubscriptionType.None:
                        typeString = Vernacular.Catalog.GetString("None");
                        break;
                    case RTXSubscriptionType.CenterPoint:
                        typeString = "CenterPoint";
                        break;
                    case RTXSubscriptionType.RangePoint:
                        typeString = "RangePoint";
                        break;
                    case RTXSubscriptionType.FieldPoint:
                        typeString = "FieldPoint";
                        break;
                    case RTXSubscriptionType.ViewPoint:
                        typeString = "ViewPoint";
                        break;
                    default:
                        typeString = Vernacular.Catalog.GetString("None");
                        break;
                }

                // An exemption is appended after a comma. For example, a non-None type with
                // exemption E2 shows as its type name followed by ", E2".
                if (HasSubscriptionExemption)
                {
                    typeString = typeString + ", " + SubscriptionExemptionString;
                }

                return typeString;
            }
        }

        public DateTime SubscriptionStartDate
        {
            get 
			{
				return _subscriptionStartDate;
			}
            set { 
				_subscriptionStartDate = value;
				RaisePropertyChanged(() => SubscriptionStartDate);
				// SubscriptionStartDateString is derived from the start date and is refreshed with
				// it.
				RaisePropertyChanged(() => SubscriptionStartDateString);
			}
        }

        public DateTime SubscriptionEndDate
        {
            get { return _subscriptionEndDate; }
            set { 
				_subscriptionEndDate = value;
				RaisePropertyChanged(() => SubscriptionEndDate);
				// SubscriptionEndDateString is derived from the end date and is refreshed with it.
				RaisePropertyChanged(() => SubscriptionEndDateString);
			}
        }

		public bool SubscriptionHasExpired 
		{
			get
			{
				// Compares dates only, against the current UTC date. A subscription that ends
				// today therefore still counts as active until the UTC date moves on. No
				// notification is raised for this property, so a binding sees a new value only
				// when it re-reads.
				return (SubscriptionEndDate.Date < DateTime.UtcNow.Date);
			}
		}

        public RTXExemptionType SubscriptionExemption
        {
            get { return _subscriptionExemption; }
            set {
				_subscriptionExemption = value;
				RaisePropertyChanged(() => HasSubscriptionExemption);
				// Changing the exemption changes both the flag and the appended text in
				// SubscriptionName, so both are announced.
				RaisePropertyChanged(() => SubscriptionName);
			}
        }

        public bool HasSubscriptionExemption
        {
            get { return SubscriptionExemption != RTXExemptionType.None; }
        }

        public string SubscriptionExemptionString
        {
            get
            {
                // Known exemptions map to fixed codes. Any unlisted value shows as the translated
                // "Unknown" rather than "None".
                switch (SubscriptionExemption)
                {
                    case RTXExemptionType.None:
                        return Vernacular.Catalog.GetString("None");
                    case RTXExemptionType.E1:
                        return "E1";
                    case RTXExemptionType.E2:
                        return "E2";
                    case RTXExemptionType.E3:
                        return "E3";
                    default:
                        return Vernacular.Catalog.GetString("Unknown");
                }
            }
        }

        public string SubscriptionStartDateString
        {
            // Formatted with the current culture's short date pattern. An unset date shows the
            // default DateTime, which is 1 January of year 1.
            get { return SubscriptionStartDate.ToShortDateString(); }
        }

        public string SubscriptionEndDateString
        {
            get { return SubscriptionEndDate.ToShortDateString(); }
        }
        #endregion
    }
}
