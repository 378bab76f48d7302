/*
 * These xUnit tests drive an engine emulation through PlayerLoopHost. Each test resets the host,
 * builds GameObjects carrying the probe scripts below, advances frames with RunFrame, and checks
 * what the scripts logged or received. The areas covered are lifecycle order, end-of-frame
 * destruction, clone reference remapping, coroutine timing, WWW over a loopback HTTP server,
 * descriptor-built Resources, file-backed PlayerPrefs and billing answers. Host statics such as
 * ResourcesPath, PlayerPrefsPath and Time.timeScale are shared across tests, so the tests set them
 * back afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Test-only scripts (top-level, so that descriptors can name them).
public class EngineProbe : MonoBehaviour
{
	/// <summary>
	/// Records each engine message as it is delivered, so tests can compare the exact sequence.
	/// </summary>
	public List<string> log = new List<string>();
	/// <summary>
	/// Gets one entry per finished Fetch: the error text if there is one, otherwise the response
	/// body.
	/// </summary>
	public List<string> fetched = new List<string>();
	void Awake() { log.Add("Awake"); }
	void Start() { log.Add("Start"); }
	void Update() { log.Add("Update"); }
	void OnDestroy() { log.Add("OnDestroy"); }
	/// <summary>
	/// Yielding null once per iteration puts each tick on its own frame; the first tick runs inside
	/// StartCoroutine.
	/// </summary>
	public IEnumerator Count(int frames) { for (int i = 0; i < frames; i++) { log.Add("tick"); yield return null; } }
	public IEnumerator Wait(float seconds) { yield return new WaitForSeconds(seconds); log.Add("waited"); }
	public IEnumerator Fetch(string url, byte[] post)
	{
		// A null post makes a plain request, which the test server sees as GET; a body makes it a
		// POST.
		var www = post == null ? new WWW(url) : new WWW(url, post);
		yield return www;
		fetched.Add(www.error ?? www.text);
	}
}

public class EngineProbeDerived : EngineProbe
{
	/// <summary>
	/// This declaration hides EngineProbe.Start, and the lifecycle test expects only this one to
	/// run.
	/// </summary>
	void Start() { log.Add("DerivedStart"); }
}

public class EngineLinkerBase : MonoBehaviour
{
	/// <summary>
	/// This field is private, yet the clone test expects its value to be copied, and descriptors
	/// set it by the name m_base.
	/// </summary>
	[SerializeField] int m_base;
	public int baseValue { get { return m_base; } set { m_base = value; } }
}

public class EngineLinker : EngineLinkerBase
{
	public GameObject target;
	[SerializeField] EngineProbe m_probe;
	/// <summary>
	/// Points outside the cloned hierarchy, so the clone test expects the clone to keep this same
	/// reference.
	/// </summary>
	public Transform outside;
	/// <summary>
	/// Filled from a prefab asset; after Instantiate it must still point at the asset's component,
	/// not a copy.
	/// </summary>
	public EngineProbe prefabProbe;
	public string label;
	public bool awakeSawProbe;
	public EngineProbe probe { get { return m_probe; } set { m_probe = value; } }
	/// <summary>
	/// When true after Instantiate, this shows references were already remapped into the clone
	/// before Awake ran.
	/// </summary>
	void Awake() { awakeSawProbe = m_probe != null && m_probe.gameObject == target; }
}

public class IapReceiver : MonoBehaviour { }

public class EngineTests
{
	/// <summary>
	/// Each frame advances 0.1 seconds, so 19 frames at timeScale 0.5 give 0.95 scaled seconds.
	/// </summary>
	static void Frames(int n) { for (int i = 0; i < n; i++) PlayerLoopHost.RunFrame(0.1f); }

	[Fact]
	public void LifeCycleFollowsUnityOrder()
	{
		PlayerLoopHost.Reset();
		var go = new GameObject("a");
		var p = go.AddComponent<EngineProbe>();
		// Awake runs inside AddComponent; Start and Update wait for the first frame.
		Assert.Equal(new[] { "Awake" }, p.log);
		Frames(1);
		Assert.Equal(new[] { "Awake", "Start", "Update" }, p.log);

		p.enabled = false;
		Frames(1);
		p.enabled = true;
		go.SetActive(false);
		Frames(1);
		// Neither the frame with the component disabled nor the frame with the object inactive
		// adds an Update, so the count stays at three.
		Assert.Equal(3, p.log.Count);
		go.SetActive(true);
		Frames(1);
		// Reactivating adds only an Update; Start does not run a second time.
		Assert.Equal(4, p.log.Count);

		// An inactive object wakes when activated; Start waits for the next frame.
		var off = new GameObject("off");
		off.SetActive(false);
		var q = off.AddComponent<EngineProbe>();
		Assert.Empty(q.log);
		off.SetActive(true);
		Assert.Equal(new[] { "Awake" }, q.log);

		// Messages are found on base classes; only the most-derived declaration runs.
		var d = new GameObject("d").AddComponent<EngineProbeDerived>();
		Frames(1);
		// Awake comes from the base class, while the derived Start replaces the base one.
		Assert.Equal(new[] { "Awake", "DerivedStart", "Update" }, d.log);
	}

	[Fact]
	public void DestroyTakesEffectAtTheEndOfTheFrame()
	{
		PlayerLoopHost.Reset();
		var go = new GameObject("a");
		var p = go.AddComponent<EngineProbe>();
		var child = new GameObject("child");
		child.transform.SetParent(go.transform);
		Object.Destroy(go);
		// Destroying null, deferred or immediate, is expected to be ignored without throwing.
		Object.Destroy(null);
		Object.DestroyImmediate(null);
		// Until the frame ends, the object still counts as alive through both its bool conversion
		// and == null.
		Assert.True(go);
		Assert.False(go == null);
		Frames(1);
		Assert.Equal("OnDestroy", p.log[p.log.Count - 1]);
		// After the frame, == null reports the object, its component and its child as gone, even
		// though the C# references are still held.
		Assert.True(go == null);
		Assert.False(go);
		Assert.True(p == null);
		Assert.True(child == null);
		Assert.Null(GameObject.Find("a"));

		// DestroyImmediate of a component removes only it, at once.
		var other = new GameObject("b");
		var q = other.AddComponent<EngineProbe>();
		Object.DestroyImmediate(q);
		Assert.Equal("OnDestroy", q.log[q.log.Count - 1]);
		Assert.Null(other.GetComponent<EngineProbe>());
		Assert.True(other);
	}

	[Fact]
	public void InstantiateClonesAndRemapsReferences()
	{
		PlayerLoopHost.Reset();
		var root = new GameObject("root");
		var linker = root.AddComponent<EngineLinker>();
		var child = new GameObject("child");
		child.transform.SetParent(root.transform);
		child.transform.localPosition = new Vector3(3, 4, 0);
		var outside = new GameObject("outside").transform;
		linker.target = child;
		linker.probe = child.AddComponent<EngineProbe>();
		linker.outside = outside;
		linker.baseValue = 7;

		// The clone takes the source name with "(Clone)" appended.
		var clone = Object.Instantiate(root);
		Assert.Equal("root(Clone)", clone.name);
		var cloneChild = clone.transform.Find("child");
		Assert.Equal(new Vector3(3, 4, 0), cloneChild.localPosition);
		var cl = clone.GetComponent<EngineLinker>();
		// References into the source hierarchy now lead to the clone's matching objects.
		Assert.Same(cloneChild.gameObject, cl.target);
		Assert.Same(cloneChild.GetComponent<EngineProbe>(), cl.probe);
		Assert.Same(outside, cl.outside);
		Assert.Equal(7, cl.baseValue);
		Assert.True(cl.awakeSawProbe);

		// Instantiate(component) gives the clone's component.
		var again = Object.Instantiate(linker);
		Assert.NotSame(linker, again);
		Assert.Same(again.gameObject.transform.Find("child").GetComponent<EngineProbe>(), again.probe);
	}

	[Fact]
	public void CoroutinesResumeOnFramesTimeAndStopWithTheirObject()
	{
		PlayerLoopHost.Reset();
		var p = new GameObject("c").AddComponent<EngineProbe>();
		p.StartCoroutine(p.Count(3));
		// After StartCoroutine there is one tick; the two following frames resume it twice, for
		// three ticks.
		Assert.Single(p.log, "tick");   // runs to its first yield at once
		Frames(2);
		Assert.Equal(3, p.log.FindAll(s => s == "tick").Count);

		// Wait(1) at timeScale 0.5 needs 20 frames: after 19 frames the scaled time is 0.95
		// seconds, and after 21 it is 1.05.
		Time.timeScale = 0.5f;
		p.StartCoroutine(p.Wait(1f));
		Frames(19);
		Assert.DoesNotContain("waited", p.log);
		Frames(2);
		Assert.Contains("waited", p.log);
		Time.timeScale = 1;

		p.StartCoroutine(p.Count(10));
		p.StopCoroutine(p.Count(10));   // a new enumerator stops nothing
		Frames(1);
		int ticks = p.log.FindAll(s => s == "tick").Count;
		// Five ticks: the three earlier ones, one at StartCoroutine and one from the frame just
		// run.
		Assert.Equal(5, ticks);
		// Deactivating the object ends its coroutines, and reactivating it does not resume them,
		// so the tick count stays frozen.
		p.gameObject.SetActive(false);
		p.gameObject.SetActive(true);
		Frames(2);
		Assert.Equal(ticks, p.log.FindAll(s => s == "tick").Count);
	}

	[Fact]
	public void WwwDoesRealHttpInsideACoroutine()
	{
		PlayerLoopHost.Reset();
		// Binding to port 0 gets a free port from the OS; it is released here so HttpListener can
		// claim it.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		var listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		// The server echoes back the method, the body and the content type, and answers /missing
		// with 404.
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				var ctx = await listener.GetContextAsync();
				string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
				ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/missing" ? 404 : 200;
				var bytes = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + body + " " + ctx.Request.ContentType);
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		});
		try
		{
			var p = new GameObject("net").AddComponent<EngineProbe>();
			var form = new WWWForm();
			form.AddField("a", "1");
			form.AddField("b", "x y");
			string url = "http://127.0.0.1:" + port + "/";
			p.StartCoroutine(p.Fetch(url + "get", null));
			p.StartCoroutine(p.Fetch(url + "post", form.data));
			p.StartCoroutine(p.Fetch(url + "missing", null));
			// Polls up to 500 frames, sleeping 10 ms between them, until all three fetches have
			// reported.
			for (int i = 0; i < 500 && p.fetched.Count < 3; i++) { Frames(1); Thread.Sleep(10); }
			// A GET has an empty body and no content type, which leaves two spaces after the
			// method.
			Assert.Contains("GET  ", p.fetched);
			// WWWForm encodes the space as %20 and supplies the form content type.
			Assert.Contains("POST a=1&b=x%20y application/x-www-form-urlencoded", p.fetched);
			// A failed request reports its error text, and the test expects it to begin with the
			// status code.
			Assert.Contains(p.fetched, s => s.StartsWith("404"));
		}
		finally
		{
			listener.Stop();
		}
	}

	[Fact]
	public void ResourcesBuildPrefabsFromDescriptors()
	{
		PlayerLoopHost.Reset();
		// A unique temporary folder keeps parallel or repeated runs from clashing.
		string dir = Path.Combine(Path.GetTempPath(), "engine-tests-" + Guid.NewGuid());
		Directory.CreateDirectory(Path.Combine(dir, "Test"));
		// Fields are set by name: "ref" names a child of the same descriptor, and "prefab" loads
		// another descriptor.
		File.WriteAllText(Path.Combine(dir, "Test", "holder.json"), @"{
			""components"": [ { ""type"": ""EngineLinker"", ""fields"": {
				""m_base"": 3, ""target"": { ""ref"": ""kid"" }, ""prefabProbe"": { ""prefab"": ""Test/part"" } } } ],
			""children"": [ { ""name"": ""kid"" } ] }");
		File.WriteAllText(Path.Combine(dir, "Test", "part.json"), @"{ ""components"": [ { ""type"": ""EngineProbe"" } ] }");
		// ResourcesPath is static, so it is saved here and restored in the finally block.
		string saved = PlayerLoopHost.ResourcesPath;
		PlayerLoopHost.ResourcesPath = dir;
		try
		{
			var asset = Resources.Load<GameObject>("Test/holder");
			Assert.Equal("holder", asset.name);
			// A second Load returns the same cached object.
			Assert.Same(asset, Resources.Load("Test/holder"));
			Assert.Null(Resources.Load("Test/none"));
			Assert.Null(GameObject.Find("holder"));   // an asset is not live
			Assert.False(asset.GetComponent<EngineLinker>().awakeSawProbe);

			var part = Resources.Load<GameObject>("Test/part");
			// The empty log shows that an asset's components are not woken.
			Assert.Empty(part.GetComponent<EngineProbe>().log);

			var go = Object.Instantiate(asset);
			var linker = go.GetComponent<EngineLinker>();
			Assert.Equal(3, linker.baseValue);
			Assert.Same(go.transform.Find("kid").gameObject, linker.target);
			Assert.Same(part.GetComponent<EngineProbe>(), linker.prefabProbe);
			// An omitted string field becomes empty rather than null.
			Assert.Equal("", linker.label);
			// Omitted references get placeholders named after the field, inside the clone.
			Assert.Same(go.transform.Find("m_probe").GetComponent<EngineProbe>(), linker.probe);
			Assert.Same(go.transform.Find("outside"), linker.outside);

			// LoadAsync completes only on the next frame.
			var request = Resources.LoadAsync("Test/part");
			Assert.False(request.isDone);
			Frames(1);
			Assert.True(request.isDone);
			Assert.Same(part, request.asset);
		}
		finally
		{
			PlayerLoopHost.ResourcesPath = saved;
			Directory.Delete(dir, true);
		}
	}

	[Fact]
	public void PlayerPrefsPersistInTheirFile()
	{
		PlayerLoopHost.Reset();
		string file = Path.Combine(Path.GetTempPath(), "engine-prefs-" + Guid.NewGuid() + ".json");
		try
		{
			// PlayerPrefsPath selects the backing file; setting it again reloads the saved values
			// from that file.
			PlayerLoopHost.PlayerPrefsPath = file;
			PlayerPrefs.SetInt("count", 5);
			PlayerPrefs.SetString("token", "abc");
			PlayerPrefs.SetString("gone", "x");
			PlayerPrefs.DeleteKey("gone");
			PlayerPrefs.Save();

			PlayerLoopHost.PlayerPrefsPath = null;
			Assert.False(PlayerPrefs.HasKey("count"));
			PlayerLoopHost.PlayerPrefsPath = file;
			Assert.Equal(5, PlayerPrefs.GetInt("count"));
			Assert.Equal("abc", PlayerPrefs.GetString("token"));
			Assert.False(PlayerPrefs.HasKey("gone"));
			// A missing key reads as an empty string, and GetInt on a key holding a string reads
			// as 0.
			Assert.Equal("", PlayerPrefs.GetString("gone"));
			Assert.Equal(0, PlayerPrefs.GetInt("token"));
		}
		finally
		{
			PlayerLoopHost.PlayerPrefsPath = null;
			File.Delete(file);
		}
	}

	[Fact]
	public void BillingAnswersUnpaidUnlessATestApproves()
	{
		PlayerLoopHost.Reset();
		var iap = new GameObject("IAPHost").AddComponent<IAP>();
		// The frame is needed for Start to run before any request is made.
		Frames(1);   // Start starts the service with this object's name

		var answers = new List<string>();
		IAP.ProductInfo[] products = null;
		iap.requestProductsInfo(new[] { "gold" }, (p, e) => products = p);
		iap.startPurchase("gold", true, (sku, cancel, e) => answers.Add(sku + ":" + cancel + ":" + (e == null)));
		// Answers arrive on a frame, not during the call.
		Assert.Empty(answers);
		Frames(1);
		Assert.Equal("gold", Assert.Single(products).sku);
		// An unapproved purchase answers as cancelled, with no error.
		Assert.Equal(new[] { "gold:True:True" }, answers);

		// The approval covers only the next purchase, so the third answer is cancelled again.
		PlayerLoopHost.ApprovePurchase("gold");
		iap.startPurchase("gold", true, (sku, cancel, e) => answers.Add(sku + ":" + cancel + ":" + (e == null)));
		Frames(1);
		iap.startPurchase("gold", true, (sku, cancel, e) => answers.Add(sku + ":" + cancel + ":" + (e == null)));
		Frames(1);
		Assert.Equal(new[] { "gold:True:True", "gold:False:True", "gold:True:True" }, answers);
	}
}
