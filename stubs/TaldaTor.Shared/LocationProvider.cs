// Stand-in for the outside TaldaTor.Shared location library, which cannot be had here: only the
// members that InstallerLib calls. Its addresses are built from the base address in the
// environment variable LOCATION_BASE_URL, read at each call.
using System;
using System.Globalization;

namespace TaldaTor.Shared.LocationConfiguration
{
    /// <summary>
    /// The location set of one culture. Current is the one of the current UI culture.
    /// </summary>
    public class LocationProvider : ILocationSet
    {
        private readonly CultureInfo culture;

        private LocationProvider(CultureInfo culture)
        {
            this.culture = culture;
        }

        public static LocationProvider Current
        {
            get
            {
                return new LocationProvider(CultureInfo.CurrentUICulture);
            }
        }

        public ILocationSet CreateLocationSet(CultureInfo culture)
        {
            return new LocationProvider(culture);
        }

        public Uri RegistrationInfoURL
        {
            get
            {
                return new Uri(BaseURL, "registration/config.xml");
            }
        }

        public Uri FamilyTreeMakerTrialLinkURL
        {
            get
            {
                return new Uri(BaseURL, "trial/" + culture.Name);
            }
        }

        private static Uri BaseURL
        {
            get
            {
                return new Uri(Environment.GetEnvironmentVariable("LOCATION_BASE_URL"));
            }
        }

        public void Dispose()
        {
        }
    }
}
