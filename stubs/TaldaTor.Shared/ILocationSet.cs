// Stand-in for the outside TaldaTor.Shared location library, which cannot be had here: only the
// members that InstallerLib calls.
using System;

namespace TaldaTor.Shared.LocationConfiguration
{
    public interface ILocationSet : IDisposable
    {
        Uri RegistrationInfoURL { get; }
        Uri FamilyTreeMakerTrialLinkURL { get; }
    }
}
