/*
 * Handles payments: creating charges, listing banks and tokenizing cards. Each method serializes a
 * request model to JSON and posts it through a new UtilRest. When UtilConstantsPayu.DirectPay is
 * set, charges go straight to the Payu URL the caller supplies, and the Payu reply is reshaped
 * into ChargeResponse. SendBankList and SendChargePayu turn any exception into a response with
 * Status "ERROR" and do not throw.
 */
using cyviDor.Model;
using cyviDor.Model.Payu;
using cyviDor.Util;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace cyviDor.Controller
{
    class PaymentController 
    {
        internal async Task<ChargeResponse> CreateCharge(ChargeRequest charge)
        {
            string json = JsonConvert.SerializeObject(charge);
            UtilRest clientPayment = new UtilRest();
            string jsonResponse = await clientPayment.Post(UtilRest.URI_PAYMENT_CHARGE, json);
            // A body equal to "Error" yields null; any other body is deserialized as-is.
            if (jsonResponse.Equals("Error"))
            {
                return null;
            }
            ChargeResponse chargeResponse = JsonConvert.DeserializeObject<ChargeResponse>(jsonResponse);
            return chargeResponse;
        }

        internal async Task<BankListResponse> SendBankList(BankRequestPayu bankRequestPayu, string urlPayu)
        {
            try
            {
                string jsonBankRequest = JsonConvert.SerializeObject(bankRequestPayu);
                UtilRest clientPayment = new UtilRest();
                string jsonBankListPayu = await clientPayment.Post(urlPayu, jsonBankRequest);
                return JsonConvert.DeserializeObject<BankListResponse>(jsonBankListPayu);
            }
            catch (Exception)
            {
                // Network, serialization and parse failures all land here and become a
                // BankListResponse with Status "ERROR" and a fixed message, so the caller never
                // sees the exception.
                BankListResponse banklist = new BankListResponse();
                banklist.Status = "ERROR";
                banklist.Message = "Error al realizar la consulta de los bancos!";
                return banklist;
            }
        }



        internal async Task<ChargeResponse> SendChargePayu(ChargeRequestPayu charge, string urlPayu)
        {
            
            try
            {

                string json = JsonConvert.SerializeObject(charge);
                UtilRest clientPayment = new UtilRest();
                string urlcharge = UtilRest.URI_PAYMENT_CHARGE;
                ChargeResponse mapresponse = new ChargeResponse();

                // DirectPay sets the target URL here and, after the post, how the reply is parsed,
                // so the two checks must stay in step.
                if (UtilConstantsPayu.DirectPay) {
                    urlcharge = urlPayu;
                }

                string jsonResponse = await clientPayment.Post(urlcharge, json);
                if (UtilConstantsPayu.DirectPay) {

                    
                    ChargeResponsePayu chargeResponse = JsonConvert.DeserializeObject<ChargeResponsePayu>(jsonResponse);
                    
                    // TransactionResponse is read only when Code equals UtilConstantsPayu.SUCCESS.
                    // If TransactionResponse or ExtraParameters is null there, the access throws,
                    // and the catch returns Status "ERROR".
                    if (UtilConstantsPayu.SUCCESS.Equals(chargeResponse.Code)) {

                        mapresponse.Id = chargeResponse.TransactionResponse.OrderId;
                        mapresponse.Status = chargeResponse.TransactionResponse.State;
                        mapresponse.Message = chargeResponse.TransactionResponse.ResponseCode;
                        mapresponse.bankUrl = chargeResponse.TransactionResponse.ExtraParameters.BANK_URL;

                    }
                    else
                    {
                        // On any other code, the gateway's Code and Error text become Status and
                        // Message, and Id and bankUrl stay unset.
                        mapresponse.Status = chargeResponse.Code;
                        mapresponse.Message = chargeResponse.Error;
                    }
                    

                }
                else { 
                
                    mapresponse = JsonConvert.DeserializeObject<ChargeResponse>(jsonResponse);

                }
                
                return mapresponse;

            }
            catch (Exception)
            {
                ChargeResponse errorResponse = new ChargeResponse();
                errorResponse.Status = "ERROR";
                errorResponse.Message = "Error al realizar la transacción!";
                return errorResponse;
            }
        }

        /// <summary>
        /// Posts a card-token request to the given URL and returns the parsed reply. Unlike the two
        /// charge methods, it lets exceptions reach the caller.
        /// </summary>
        internal async Task<CreditCardTokenResponse> sendTokenPayu(TokenRequest token, string urlPayu) {

            string json = JsonConvert.SerializeObject(token);
            UtilRest clientPayment = new UtilRest();
            string jsonResponse = await clientPayment.Post(urlPayu, json);
            return JsonConvert.DeserializeObject<CreditCardTokenResponse>(jsonResponse);
        
        }
    }
}
