/*
 * Builds a registration form from three required command-line arguments (first name, last name,
 * email) and sends it. It then prints the send result, the saved registration state, the stored
 * form fields and the trial link.
 */
using System;
using System.Collections.Generic;
using InstallerLib.Registration;

namespace InstallerLib.Example
{
    /// <summary>
    /// Registers the first name, last name and email given as arguments, as an installer does.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            FTMRegistrationForm form = FTMRegistrationForm.CreateDefault();
            form.FirstName = args[0];
            form.LastName = args[1];
            form.Email = args[2];
            // Without the agreement, the service refuses the form and the send reports an invalid
            // result, as the send tests show.
            form.RegistrationAgreement = true;

            Console.WriteLine("Send: " + RegistrationTools.SendRegistrationForm(form.ToDictionary()));
            Console.WriteLine("Saved result: " + RegistrationTools.SavedRegistrationResult);
            foreach (KeyValuePair<string, string> field in RegistrationTools.GetRegistrationInfo())
            {
                Console.WriteLine("  " + field.Key + " = " + field.Value);
            }
            Console.WriteLine("Trial link: " + TrialUtils.GetTrialLink());
        }
    }
}
