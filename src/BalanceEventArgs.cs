/*
 * Carries one balance update to Response handlers: a user-facing message and status, and, on
 * success, the parsed weight with its unit both as an enum and as the uppercased text the balance
 * sent.
 */
using Android.Runtime;

enum BalanceStatus : int {
    Poll = 1,
    Acknowledge = 2,
    None = 3,
    Zero = 4,
    Tare = 5,
    PushButtonTare = 6,
    AutomaticZeroTracking = 7,
    Ok = 8,
    Error = 9,
    Successful = 10,
    Aborted = 11}

enum BalanceUnit : int {
    Kilograms = 1,
    Pounds = 2,
    None = 3,
    Units = 4,
    G, KG, MG, CT, LB, OZ, OZT, GN, DWT, Momme, Mesghal, Tael, Tical, Tola, Baht, Unknown}

class BalanceEventArgs : System.EventArgs {
    public string m_sMessage;
    
    public BalanceStatus m_iStatus;
    public decimal m_iWeight;
    public BalanceUnit m_iUnit;
    
    public string m_sUnit;
    public bool m_bCustomAmount;
    }
