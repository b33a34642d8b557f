/*
 * Serializable registration payload: email, password with its confirmation, a newsletter opt-in
 * and two acceptance flags.
 */
using System;

namespace Assets.Scripts.Models
{
    [Serializable]
    public class RegisterRequest
    {
        public string Email;
        public string Password;
        public string ConfirmPassword;
    
        public bool WantsNewsletter;
        public bool AcceptRules;
        public bool AcceptPrivacyPolicy;
    }
}
