/*
 * Event data for one transfer: the object's id and type, a file hash, a response category and the
 * HTTP status.
 */
using System;
using System.Net;

namespace MinoVan.Client.App.Services
{
    

    public class TransferInfo : EventArgs
    {
        public Guid ObjectId { get; set; }

        public Type ObjectType { get; set; }

        public string FileHash { get; set; }

        public ResponseCategory ResponseCategory { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public TransferInfo()
        {
        }
    }
}
