// Stand-in for the Proyecto26 RestClient plug-in, written from the project's callers: real HTTP
// through the engine stand-in's UnityWebRequest (method, headers, body string, form data, timeout);
// the promise's callbacks run on the main thread when the request is done. A handler that throws,
// or a failed request (network error or HTTP status of 400 or more), goes to Catch.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri;
        public string Method = "GET";
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public string BodyString;
        public WWWForm FormData;
        public int? Timeout;
        public bool EnableDebug;
    }

    public class ResponseHelper
    {
        public long StatusCode { get; internal set; }
        public string Text { get; internal set; }
    }

    /// <summary>A promise settled once: Then runs on success, Catch on a failure or a throwing handler.</summary>
    public sealed class Promise<T>
    {
        bool m_Settled;
        T m_Value;
        Exception m_Error;
        readonly List<Action> m_Pending = new List<Action>();

        internal void Resolve(T value) => Settle(value, null);
        internal void Reject(Exception e) => Settle(default, e);

        void Settle(T value, Exception e)
        {
            if (m_Settled) return;
            m_Settled = true; m_Value = value; m_Error = e;
            foreach (var a in m_Pending) a();
            m_Pending.Clear();
        }

        void When(Action a) { if (m_Settled) a(); else m_Pending.Add(a); }

        public Promise<T> Then(Action<T> onResolved)
        {
            var next = new Promise<T>();
            When(() =>
            {
                if (m_Error != null) { next.Reject(m_Error); return; }
                try { onResolved(m_Value); next.Resolve(m_Value); }
                catch (Exception e) { next.Reject(e); }
            });
            return next;
        }

        public Promise<T> Catch(Action<Exception> onRejected)
        {
            var next = new Promise<T>();
            When(() =>
            {
                if (m_Error == null) { next.Resolve(m_Value); return; }
                try { onRejected(m_Error); next.Resolve(default); }
                catch (Exception e) { next.Reject(e); }
            });
            return next;
        }
    }

    public static class RestClient
    {
        public static Promise<ResponseHelper> Request(RequestHelper options)
        {
            var promise = new Promise<ResponseHelper>();
            UnityWebRequest request;
            if (options.FormData != null) request = UnityWebRequest.Post(options.Uri, options.FormData);
            else
            {
                request = new UnityWebRequest(options.Uri, options.Method);
                if (options.BodyString != null)
                    request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(options.BodyString)) { contentType = "application/json" };
            }
            request.method = options.Method;
            request.timeout = options.Timeout ?? 0;
            foreach (var h in options.Headers ?? new Dictionary<string, string>()) request.SetRequestHeader(h.Key, h.Value);
            if (options.EnableDebug) Debug.Log("RestClient: " + options.Method + " " + options.Uri);
            request.SendWebRequest().completed += _ =>
            {
                var response = new ResponseHelper { StatusCode = request.responseCode, Text = request.downloadHandler.text };
                if (options.EnableDebug) Debug.Log("RestClient: " + request.responseCode + " " + options.Uri);
                if (request.result == UnityWebRequest.Result.Success) promise.Resolve(response);
                else promise.Reject(new Exception(request.error));
            };
            return promise;
        }
    }
}
