/*
 * Holds plain and parameterized callbacks for the positive and negative buttons. The two click
 * handlers match the builder's button click signature (sender, DialogClickEventArgs) and run
 * whichever callbacks are set.
 */
using Android.Content;
using Android.App;

//Alert dialog builder with an onclick listener that runs a callback
class CAlertDialog : AlertDialog.Builder {
    public CDebug.CallBack m_pPositiveCallBackFunction;
    public CDebug.CallBack m_pNegativeCallBackFunction;
    public CDebug.ParameterizedCallBack m_pParameterizedPositiveCallBackFunction;
    public CDebug.ParameterizedCallBack m_pParameterizedNegativeCallBackFunction;
    public System.Object[] m_aParameterizedCallBackArguments;

    /// <summary>
    /// Built on the running activity, whose window a shown dialog needs.
    /// </summary>
    public CAlertDialog() : base(global::Application.Context) {
         }

    /// <summary>
    /// Runs the plain negative callback first, then the parameterized one with the shared argument
    /// array; either, both or neither may be set, and an unset one is skipped.
    /// </summary>
    public void OnNegativeButtonClicked(System.Object _, DialogClickEventArgs _2) {
        if (m_pNegativeCallBackFunction != null) {
             m_pNegativeCallBackFunction();
             }

        if (m_pParameterizedNegativeCallBackFunction != null) {
             m_pParameterizedNegativeCallBackFunction(m_aParameterizedCallBackArguments);
             }
         }

    /// <summary>
    /// Mirrors the negative handler for the positive button, passing the same
    /// m_aParameterizedCallBackArguments array that both parameterized callbacks receive.
    /// </summary>
    public void OnPositiveButtonClicked(System.Object _, DialogClickEventArgs _2) {
        if (m_pPositiveCallBackFunction != null) {
             m_pPositiveCallBackFunction();
             }
        
        if (m_pParameterizedPositiveCallBackFunction != null) {
             m_pParameterizedPositiveCallBackFunction(m_aParameterizedCallBackArguments);
             }
         }
     }
