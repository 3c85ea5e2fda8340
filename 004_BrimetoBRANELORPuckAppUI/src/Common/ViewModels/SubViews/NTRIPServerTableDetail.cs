/*
 * Wraps one NTRIP source table entry as a selectable list row. Code outside must assign
 * ServerTable before any bound property is read, because every data property dereferences it. The
 * distance is converted from kilometres to metres. The row height is chosen from two things:
 * whether a distance is present and the IsTabletFormFactor flag. IsSelected and IsNotSelected are
 * kept as a linked pair.
 */
using MvvmCross.Navigation;
using System;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters;
using System.Globalization;
using MvvmCross;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class NTRIPServerTableDetail : MvxViewModelEx
    {
        private bool _isSelected;
        public bool IsSelected {
            get { return _isSelected; }
            set {
                // Returns early when the value is unchanged, so reselecting a row raises no
                // notifications.
                if (value == _isSelected) {
                    return;
                }
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
                // IsNotSelected is derived from IsSelected, so both names are announced together.
                // The names are passed as strings, so they must be kept in step if either property
                // is renamed.
                RaisePropertyChanged("IsNotSelected");
            }
        }

        public bool IsNotSelected {
            get { return !IsSelected; }
        }

        public NTRIPServerTableDetail(IMvxNavigationService navigationService) : base(navigationService) {
        }

        public NTRIPSourceTableEntry ServerTable { get; set; }

        public string SourceId { get { return ServerTable.SourceID; } }

        public string MountPoint { get { return ServerTable.MountPoint; } }

        public string Format { get { return ServerTable.Format; } }

        public string NavigationSystems { get { return ServerTable.NavigationSystems; } }

        /// <summary>
        /// For example, DistanceKM 2.5 gives 2500 metres. A NaN distance stays NaN after the
        /// multiplication.
        /// </summary>
        private double DistanceInMeters { get { return ServerTable.DistanceKM * 1000; } }

        public string DistanceToBaseStationString
        {
            get
            {
                // The converter is resolved from the MvvmCross container. If the result cannot be
                // cast to MetresToHumanValueConverter, the `as` gives null and the method returns
                // an empty string.
                MetresToHumanValueConverter metresConverter = Mvx.Resolve(typeof(MetresToHumanValueConverter)) as MetresToHumanValueConverter;
                if (null != metresConverter)
                {
                    return metresConverter.Convert(DistanceInMeters, typeof(String), null, CultureInfo.CurrentCulture).ToString();
                }

                return string.Empty;
            }
        }

        public double DistanceToBaseStation { get { return DistanceInMeters; } }

        public bool IsTabletFormFactor { get; set; }

        public float Height
        {
            get
            {
                // A row with a distance needs room for the extra distance line, so it is taller.
                // With distance: 155 on tablet, 255 otherwise. Without distance: 125 on tablet,
                // 200 otherwise.
                if (!Double.IsNaN(ServerTable.DistanceKM)) {
                    return GetDistancePresentCellHeight();
                }
                return GetDistanceAbsentCellHeight();
            }
        }

        private float GetDistancePresentCellHeight()
        {
            if (this.IsTabletFormFactor) {
                return 155f;
            }
            return 255f;
        }

        private float GetDistanceAbsentCellHeight()
        {
            if (this.IsTabletFormFactor) {
                return 125f;
            }
            return 200f;
        }

        // labels
        public string PromptMountPoint { get { return Vernacular.Catalog.GetString("Base station mount point"); } }
        public string PromptFormat { get { return Vernacular.Catalog.GetString("Format"); } }
        public string PromptNavigationSystems { get { return Vernacular.Catalog.GetString("Navigation systems"); } }
        public string PromptDistanceToBaseStation { get { return Vernacular.Catalog.GetString("Distance to base station"); } }

        /// <summary>
        /// NaN in DistanceKM marks a missing distance. Views use this flag to decide whether to
        /// show the distance line.
        /// </summary>
        public bool GotDistanceToBaseStation { get { return !Double.IsNaN(ServerTable.DistanceKM); } }
    }
}
