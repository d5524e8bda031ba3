/// <summary>
/// Raised by CBalance with the result of a weighing.
/// </summary>
delegate void BalanceEventHandler(object pSender, BalanceEventArgs pEventArgs);
