namespace cyviDor.Util
{
    /// <summary>
    /// Constantes de la API de pagos de PayU (Colombia) y de los tipos de pago de la aplicación.
    /// </summary>
    public class UtilConstantsPayu
    {
        /// <summary>Las transacciones PayU van directo a la URL de PayU de la sede (PaymentConfig.PayuConfig.Url),
        /// no a través del backend; solo así llega la URL del banco (BANK_URL) del pago PSE.</summary>
        public static bool DirectPay = true;

        /// <summary>Pedir a PayU un token de la tarjeta antes del cobro; sin él, el cobro lleva los datos de la tarjeta.</summary>
        public static bool UseToken = true;

        // Comandos
        public const string COMMAND = "CREATE_TOKEN";
        public const string COMMAND_BANKS = "GET_BANKS_LIST";
        public const string COMMAND_PAY = "SUBMIT_TRANSACTION";

        public const string LANGUAGE = "es";
        public const string PAYMENT_COUNTRY = "CO";
        public const string CURRENCY = "COP";
        public const string AUTHORIZATION_AND_CAPTURE = "AUTHORIZATION_AND_CAPTURE";
        public const string INSTALLMENTS_NUMBER = "1";

        // Respuestas de PayU (code) y estados de la transacción (state)
        public const string SUCCESS = "SUCCESS";
        public const string ERROR = "ERROR";
        public const string APPROVED = "APPROVED";
        public const string DECLINED = "DECLINED";
        public const string PENDING = "PENDING";
        // Resultado del pago PSE en la aplicación
        public const string REJECTED = "REJECTED";
        public const string FAILED = "FAILED";

        // Franquicias de tarjeta
        public const string VISA = "VISA";
        public const string MASTERCARD = "MASTERCARD";
        public const string DINERS = "DINERS";
        public const string AMEX = "AMEX";

        public const string PAYMENT_METHOD_PSE = "PSE";

        // Tipos de pago de una orden (UtilPayment.PaymentTypeText)
        public const string CASH = "CS";
        public const string CREDITCARD = "CC";
        public const string DATAPHONE = "DP";
        public const string PAY_RESTAURANT = "PR";
        public const string PSE = "PSE";
        public const string TRANSFER = "TF";

        /// <summary>Separador de los campos de la firma MD5.</summary>
        public const string PRIME = "~";

        public const string REFERENCE_CODE = "CYVIDOR";
        public const string DESCRIPTION_ORDER_PAYU = " CyviDor order ";
        /// <summary>Prefijo de la descripción de un pago con tarjeta en modo de pruebas.</summary>
        public const string PPS = "PPS";

        public const string PSE_REFERENCE1 = "CYVIDOR";
        public const string RESTAURANT_NIT = "900123456-7";

        /// <summary>Confirmación de PayU al backend.</summary>
        public static readonly string NOTIFY_URL = UtilRest.BASE_URL + "payment/payu/notify";

        /// <summary>Vuelta del banco a la aplicación (filtro de WebAuthenticationCallbackActivity).</summary>
        public const string RESPONSE_URL = "io.example.native://callback";
    }
}
