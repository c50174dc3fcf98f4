using UnityEngine;

namespace RENLELOR.Features.Login
{
    /// <summary>
    /// Static configuration konfigurasi ukuran rect panel untuk setiap state dalam Login flow.
    /// Menggunakan readonly static untuk mencegah allocation.
    /// </summary>
    public static class LoginPanelSizeConfig
    {
        /// <summary>
        /// Ukuran rect panel PnlSignIn (Login screen)
        /// </summary>
        public static readonly Vector2 SignInPanelSize = new Vector2(548f, 838f);

        /// <summary>
        /// Ukuran rect panel PnlForgotPassWord (Forgot Password screen)
        /// </summary>
        public static readonly Vector2 ForgotPasswordPanelSize = new Vector2(548f, 545f);

        /// <summary>
        /// Ukuran rect panel PnlSignUp (Sign Up screen)
        /// </summary>
        public static readonly Vector2 SignUpPanelSize = new Vector2(548f, 827f);

        /// <summary>
        /// Ukuran rect panel PnlLoginSuccess (Login Success screen)
        /// </summary>
        public static readonly Vector2 LoginSuccessPanelSize = new Vector2(548f, 527f);

        /// <summary>
        /// Ukuran rect panel PnlSignUpSuccess (Sign Up Success screen)
        /// </summary>
        public static readonly Vector2 SignUpSuccessPanelSize = new Vector2(548f, 729f);

        /// <summary>
        /// Ukuran rect panel PnlForgotPassSucces (Forgot Password Success screen)
        /// </summary>
        public static readonly Vector2 ForgotPassSuccessPanelSize = new Vector2(548f, 729f);
    }
}
