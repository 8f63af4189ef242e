/*
 * Plain data holder for a blocker's email, the blocked email and a reason, each a get/set property
 * over a private field with no validation.
 */
namespace PoweredBy.Domain.Flamingo {
    public class BlockSharedUserModel {
        private string blockerEmail;
        private string email;
        private string reason;
        /// <summary>
        /// The parameterless constructor leaves all three fields null until their properties are
        /// set.
        /// </summary>
        public BlockSharedUserModel() {
        }
        public string BlockerEmail {
            get {
                return blockerEmail;
            }
            set {
                blockerEmail = value;
            }
        }
        public string Email {
            get {
                return email;
            }
            set {
                email = value;
            }
        }
        public string Reason {
            get {
                return reason;
            }
            set {
                reason = value;
            }
        }
    }
}
