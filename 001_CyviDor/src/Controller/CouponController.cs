/*
 * Checks a coupon code with the server for a given user and order total.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using cyviDor.Model;
using cyviDor.Util;


namespace cyviDor.Controller
{
    public class CouponController
    {
        /// <summary>
        /// Returns a Coupon on a success status and an Error otherwise, so callers must test the
        /// runtime type. Code and email are URL-escaped, and the total uses the invariant culture,
        /// so 12.5 goes into the URI as "12.5" and never as "12,5".
        /// </summary>
        internal async Task<Object> ValidateCoupon(string codeCoupon, string emailUser, double totalOrder)
        {
            UtilRest clientCoupon = new UtilRest();
            HttpResponseMessage httpCouponResponse = await clientCoupon.GetAsync(String.Format(System.Globalization.CultureInfo.InvariantCulture, UtilRest.URI_COUPON_VALIDATE, Uri.EscapeDataString(codeCoupon), Uri.EscapeDataString(emailUser), totalOrder));
            if (httpCouponResponse.IsSuccessStatusCode)
            {
                Coupon couponValidate = clientCoupon.ConvertObject<Coupon>(httpCouponResponse);
                return couponValidate;
            }

            Error errorMapped = clientCoupon.ConvertObject<Error>(httpCouponResponse);
            return errorMapped;
        }
    }
}
