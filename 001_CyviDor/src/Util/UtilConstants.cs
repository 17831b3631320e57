using System;

namespace cyviDor.Util
{
    /// <summary>
    /// Constantes de la aplicación. Los estados son los mismos textos que guarda el backend.
    /// </summary>
    public class UtilConstants
    {
        public const string RESTAURANT_NAME = "CyviDor";

        // Estados de una orden, en el orden en que avanza.
        public const string ORDER_STATUS_PLACED = "PLACED";
        public const string ORDER_STATUS_INPROGRESS = "INPROGRESS";
        public const string ORDER_STATUS_READY = "READY";
        public const string ORDER_STATUS_DELIVERING = "DELIVERING";
        public const string ORDER_STATUS_COMPLETE = "COMPLETE";
        public const string ORDER_STATUS_CANCELED = "CANCELED";

        // Estados de la lista de espera: una entrada nueva no tiene estado (en espera).
        public const string STATUS_WAITLIST = "";
        public const string STATUS_NOTIFIED_WAITLIST = "NOTIFIED";
        public const string STATUS_SEATED_WAITLIST = "SEATED";
        public const string STATUS_CANCELLED_WAITLIST = "CANCELLED";

        public const string COLOR_WAITLIST_STATUS_DEFAULT = "#20548B";
        public const string COLOR_WAITLIST_STATUS_CACELLED = "#B22222";

        /// <summary>Formato de la fecha de la lista de espera (parte de la URI waitlist/date/{fecha}).</summary>
        public const string FORMAT_DATE = "yyyy-MM-dd";

        /// <summary>Minutos de espera estimados por grupo cuando la lista no trae otro valor.</summary>
        public const int ETA = 15;

        // Estados de los puntos de una orden: la orden suma puntos, canjea puntos, o no aplica.
        public const string REWARDS_STATUS_PLACED = "PLACED";
        public const string REWARDS_STATUS_REDEEM = "REDEEM";
        public const string REWARDS_STATUS_NOT_APLICABLE = "NOT_APPLICABLE";

        // Correo del restaurante (formulario de contacto).
        public static readonly string EMAIL_SMTP = GetSetting("CYVIDOR_SMTP_HOST", "localhost");
        public const string EMAIL_COMPANY = "restaurant@cyvidor.test";
        public static readonly string EMAIL_PASSWORD_COMPANY = GetSetting("CYVIDOR_SMTP_PASSWORD", "cyvidor-smtp");

        /// <summary>Sitio del desarrollador de la aplicación (logo del menú lateral).</summary>
        public const string OXESURL = "https://oxes.example/";

        /// <summary>Imagen de personas de la lista de espera (servicio de imágenes del backend).</summary>
        public static readonly string OXES_URL_IMAGES_PEOPLE = UtilRest.SERVICE + "/people";
        public static readonly string JALMENIX_URL_IMAGES_PEOPLE = UtilRest.SERVICE + "/people";

        /// <summary>Clave pública de Stripe por defecto (cada sede trae la suya en PaymentConfig.PkStripe).</summary>
        public const string PAYMENT_API_KEY = "pk_test_cyvidor";

        public static string DEFAULT_LANGUAGE = "en";
        public static string MAP_LATITUD;
        public static string MAP_LONGITUD;

        private static string GetSetting(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
