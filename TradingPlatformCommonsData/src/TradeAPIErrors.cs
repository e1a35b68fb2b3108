/*
 * Lists the outcome codes of trading API calls, from success through connection, login, order and
 * permission failures.
 */
namespace TradingPlatformCommons.Data
{
    public enum TradeAPIErrors
    {
        /// <summary>
        /// As the first member, this has the value zero, so an unset TradeAPIErrors value reads as
        /// no error.
        /// </summary>
        API_no_error,
        API_not_initialized,
        API_not_connected,
        API_already_logged_in,
        API_login_incorrect,
        API_host_connect_timeout,
        API_login_timeout,
        API_connect_attempt_failed,
        API_incompatible_version,
        API_invalid_new_password,
        API_unknown_order_type,
        API_unknown_contract,
        API_unknown_orderID,
        API_amend_disabled,
        API_invalid_state_for_amend,
        API_invalid_state_for_cancel,
        API_invalid_amend_order_type,
        API_invalid_price,
        API_invalid_lots,
        API_no_permission,
        API_invalid_contract_state_for_trade,
        API_custom_message,
        /// <summary>
        /// Members are numbered by position, so a code inserted before the end renumbers every
        /// member after it.
        /// </summary>
        API_2FA_failed
    }
}
