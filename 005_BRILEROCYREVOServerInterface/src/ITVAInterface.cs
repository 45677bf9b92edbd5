using CookComputing.XmlRpc;

namespace BRILERO.CYREVOServerInterface
{
	/// <summary>
	/// Fixed local endpoint; a proxy built from this interface calls this address unless its Url is
	/// changed.
	/// </summary>
	[XmlRpcUrlAttribute("http://127.0.0.1:8880/xmlrpc")]
	public interface ITVAAuthServer : IXmlRpcProxy
	{
		[XmlRpcMethodAttribute("cyrevo1.user.verify")]
		void CYREVO1_UserVerify(CYREVOAuth auth);
		
		[XmlRpcMethodAttribute("cyrevo1.token.fetch")]
		string CYREVO1_TokenFetch(string code);

		// Provide to server 
		[XmlRpcMethodAttribute("cyrevo1.pcusage.put")]
		void CYREVO1_PCUsagePut(CYREVOAuth auth, CYREVOUsage[] usage);
		
		// This is called to see if the web server has any new records for the PC to record.  
		[XmlRpcMethodAttribute("cyrevo1.record.peek")]
		int CYREVO1_RecordPeek(CYREVOAuth Auth);
		
		// The server will offer the next video item for recording.
		[XmlRpcMethodAttribute("cyrevo1.record.next")]
		object[] CYREVO1_RecordNext(CYREVOAuth auth, string [] episodes);

		[XmlRpcMethodAttribute("cyrevo1.record.done")]
		void CYREVO1_RecordDone(CYREVOAuth auth, CYREVOUsage usage);
		
		/// <summary>
		/// Both methods map to cyrevo1.queue.put and differ only in the subscription type sent.
		/// </summary>
		[XmlRpcMethodAttribute("cyrevo1.queue.put")]
		void CYREVO1_QueuePutNoSub(CYREVOAuth auth, string [] queueIds, SubscriptionStub [] subscriptions);

		[XmlRpcMethodAttribute("cyrevo1.queue.put")]
		void CYREVO1_QueuePut(CYREVOAuth auth, string [] queueIds, Subscription [] subscriptions);
		
		[XmlRpcMethodAttribute("cyrevo1.queue.get")]
		object [] CYREVO1_QueueGet(CYREVOAuth auth);
		
		[XmlRpcMethodAttribute("cyrevo1.pcversion.get")]
		string [] CYREVO1_GetVersion(CYREVOAuth auth);
	}
	/// <summary>
	/// The same calls as ITVAInterface2, but without the proxy base or URL, so it fits the serving
	/// side of these methods.
	/// </summary>
	public interface ITVAInterface1
	{
		[XmlRpcMethodAttribute("cyrevo1.pc.video.list")]
		CYREVOFileInfo [] pcVideoList_v1(CYREVOAuth auth, string startDate);
		
		[XmlRpcMethodAttribute("cyrevo1.pc.video.delete")]
		string pcVideoDelete_v1(CYREVOAuth auth, string fileName);

		[XmlRpcMethodAttribute("cyrevo1.pc.video.version")]
		string pcVideoVersion_v1();		
	}
	
	
	[XmlRpcUrlAttribute("http://127.0.0.1:8880/xmlrpc")]
	public interface ITVAInterface2 : IXmlRpcProxy
	{
		[XmlRpcMethodAttribute("cyrevo1.pc.video.list")]
		CYREVOFileInfo [] pcVideoList_v1(CYREVOAuth auth, string startDate);
		
		[XmlRpcMethodAttribute("cyrevo1.pc.video.delete")]
		string pcVideoDelete_v1(CYREVOAuth auth, string fileName);

		[XmlRpcMethodAttribute("cyrevo1.pc.video.version")]
		string pcVideoVersion_v1();		
	}
}
