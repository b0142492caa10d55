// Replacement backend: the account messages (register a device, activate and log in, user id,
// customer details). The devices are kept in Seed["devices"], by device id.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DorneNor.Server
{
    public partial class Backend
    {
        readonly Random random = new Random();

        void RegisterAccountHandlers()
        {
            handlers["REGISTER_DEVICE_REQUEST"] = RegisterDevice;
            handlers["APP_ACTIVATE_AND_LOGIN_REQUEST"] = ActivateAndLogin;
            handlers["GET_USER_ID_REQUEST"] = GetUserId;
            handlers["APP_CUSTOMER_DETAILS_REQUEST"] = ForCustomer((m, c) => Ok("APP_CUSTOMER_DETAILS_RESPONSE", CustomerDetails(c)));
        }

        JArray Customers { get { return (JArray)Seed["customers"]; } }

        JObject Devices { get { return (JObject)(Seed["devices"] ?? (Seed["devices"] = new JObject())); } }

        Answer RegisterDevice(JObject m)
        {
            var msisdn = (string)m["msisdn"];
            var code = random.Next(0, 10000).ToString("0000");
            Devices[(string)m["deviceId"]] = new JObject { ["msisdn"] = msisdn, ["registrationCode"] = code };
            Log("SMS to " + msisdn + ": code " + code);
            SmsSent?.Invoke(msisdn, "Din aktiveringskod: " + code);
            return Ok("REGISTER_DEVICE_RESPONSE", new { success = true });
        }

        Answer ActivateAndLogin(JObject m)
        {
            var device = (JObject)Devices[(string)m["deviceId"] ?? ""];
            if (device == null || (string)device["registrationCode"] != (string)m["registrationCode"])
            {
                return Error("UNAUTHORIZED", m);
            }
            var msisdn = (string)device["msisdn"];
            var customer = Customers.OfType<JObject>().FirstOrDefault(c => (string)c["msisdn"] == msisdn);
            if (customer == null)
            {
                customer = new JObject
                {
                    ["userId"] = "U" + (Customers.Count + 1),
                    ["msisdn"] = msisdn,
                    ["userName"] = msisdn
                };
                Customers.Add(customer);
            }
            device["deviceKey"] = Guid.NewGuid().ToString("N");
            device["userId"] = customer["userId"];
            device.Remove("registrationCode");
            var details = CustomerDetails(customer);
            details["confirmationCode"] = device["deviceKey"];
            return Ok("APP_ACTIVATE_AND_LOGIN_RESPONSE", details);
        }

        Answer GetUserId(JObject m)
        {
            var customer = Customer(m);
            return Ok("GET_USER_ID_RESPONSE", customer == null
                ? new JObject { ["status"] = "LOG_OUT" }
                : new JObject { ["status"] = "OK", ["userId"] = customer["userId"] });
        }

        // The customer whose device sent the message, known by the device key it was given.
        JObject Customer(JObject m)
        {
            var device = (JObject)Devices[(string)m["deviceId"] ?? ""];
            if (device == null || device["deviceKey"] == null || (string)device["deviceKey"] != (string)m["deviceKey"])
            {
                return null;
            }
            return Customers.OfType<JObject>().First(c => (string)c["userId"] == (string)device["userId"]);
        }

        JObject CustomerDetails(JObject c)
        {
            var method = (string)c["preferredPaymentMethod"];
            return new JObject
            {
                ["customerId"] = c["userId"],
                ["userId"] = c["userId"],
                ["userName"] = c["userName"],
                ["msisdn"] = c["msisdn"],
                ["personalIdentityNumber"] = c["personalIdentityNumber"],
                ["emailAddress"] = c["emailAddress"],
                ["isActive"] = true,
                ["lockedOut"] = false,
                ["isLockedOut"] = false,
                ["passedCreditCheck"] = c["personalIdentityNumber"] != null,
                ["customerHasValidPaymentMethod"] = method == "Invoice" || (method == "Card" && c["maskedCardNumber"] != null),
                ["paymentInfo"] = new JObject
                {
                    ["preferredPaymentMethod"] = method ?? "Card",
                    ["invoiceDeliveryType"] = c["invoiceDeliveryType"],
                    ["maskedCardNumber"] = c["maskedCardNumber"]
                },
                ["invoiceFeeConfiguration"] = Seed["invoiceFeeConfiguration"].DeepClone()
            };
        }
    }
}
