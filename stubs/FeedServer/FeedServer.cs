/*
 * Stand-in for the hosts the reader talks to that can't be reached here: the feed repository
 * (std.xml, categories.xml, comms.xml and the usage report udata.pl), the headline feed's host and
 * the news sites that feeds live on. It is a small HTTP server on 127.0.0.1 that serves the files
 * of a folder. Each file is answered with a Content-Type naming its charset, Last-Modified and an
 * ETag, and a request whose If-None-Match or If-Modified-Since still matches gets 304. A request
 * for udata.pl has its query written to the output and is answered 200. Every answer is written
 * to the output as "<status> <path>".
 * Usage: mono FeedServer.exe <folder> <port>
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace QuameTix.StandIn
{
	public class FeedServer
	{
		private HttpListener prListener;
		private string prRoot;

		public FeedServer(string p_root, int p_port)
		{
			prRoot = Path.GetFullPath(p_root);
			prListener = new HttpListener();
			prListener.Prefixes.Add("http://127.0.0.1:" + p_port + "/");
		}

		public void Start()
		{
			prListener.Start();
			Thread thread = new Thread(new ThreadStart(serve));
			thread.IsBackground = true;
			thread.Start();
		}

		private void serve()
		{
			while (prListener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = prListener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					answer(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("error " + context.Request.Url.AbsolutePath + ": " + e.Message);
				}
				finally
				{
					context.Response.Close();
				}
			}
		}

		private void answer(HttpListenerContext p_context)
		{
			HttpListenerRequest request = p_context.Request;
			HttpListenerResponse response = p_context.Response;
			string path = Uri.UnescapeDataString(request.Url.AbsolutePath);

			if (path.EndsWith("/udata.pl"))
			{
				Console.WriteLine("usage report: " + request.Url.Query.TrimStart('?'));
				write(response, 200, path, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("OK"));
				return;
			}

			string file = Path.GetFullPath(Path.Combine(prRoot, path.TrimStart('/')));
			if (!file.StartsWith(prRoot) || !File.Exists(file))
			{
				write(response, 404, path, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found"));
				return;
			}

			byte[] content = File.ReadAllBytes(file);
			DateTime modified = File.GetLastWriteTimeUtc(file);
			// HTTP dates carry whole seconds, so the file time is cut to whole seconds too.
			modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			string etag = "\"" + modified.Ticks.ToString("x") + "-" + content.Length.ToString("x") + "\"";
			response.AddHeader("Last-Modified", modified.ToString("r", CultureInfo.InvariantCulture));
			response.AddHeader("ETag", etag);

			string ifNoneMatch = request.Headers["If-None-Match"];
			string ifModifiedSince = request.Headers["If-Modified-Since"];
			DateTime since;
			bool notModified;
			if (ifNoneMatch != null)
			{
				notModified = (ifNoneMatch == etag);
			}
			else
			{
				notModified = ifModifiedSince != null
					&& DateTime.TryParse(ifModifiedSince, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since)
					&& modified <= since;
			}
			if (notModified)
			{
				write(response, 304, path, null, null);
				return;
			}
			write(response, 200, path, contentType(file, content), content);
		}

		/// <summary>
		/// XML is named text/xml with the charset of its declaration, UTF-8 when it names none;
		/// HTML is text/html and anything else text/plain, both in UTF-8.
		/// </summary>
		private static string contentType(string p_file, byte[] p_content)
		{
			string extension = Path.GetExtension(p_file).ToLower();
			if (extension == ".xml")
			{
				string head = Encoding.ASCII.GetString(p_content, 0, Math.Min(200, p_content.Length));
				Match match = Regex.Match(head, "^(\uFEFF|[^<]*)<\\?xml[^>]*encoding=[\"']([^\"']+)[\"']");
				return "text/xml; charset=" + (match.Success ? match.Groups[2].Value : "utf-8");
			}
			if (extension == ".html" || extension == ".htm")
			{
				return "text/html; charset=utf-8";
			}
			return "text/plain; charset=utf-8";
		}

		private static void write(HttpListenerResponse p_response, int p_status, string p_path, string p_contentType, byte[] p_content)
		{
			Console.WriteLine(p_status + " " + p_path);
			p_response.StatusCode = p_status;
			if (p_contentType != null)
			{
				p_response.ContentType = p_contentType;
			}
			if (p_content != null)
			{
				p_response.ContentLength64 = p_content.Length;
				p_response.OutputStream.Write(p_content, 0, p_content.Length);
			}
		}

		public static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("Usage: mono FeedServer.exe <folder> <port>");
				return;
			}
			FeedServer server = new FeedServer(args[0], int.Parse(args[1]));
			server.Start();
			Console.WriteLine("Serving " + server.prRoot + " on http://127.0.0.1:" + args[1] + "/");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
