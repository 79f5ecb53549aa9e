/*
 * Models a voucher order and its codes. Cost and the dates are nullable, so a JSON null reads as
 * null instead of making Newtonsoft.Json throw on a plain decimal or DateTime.
 */
using System;
using System.Collections.Generic;

namespace DigicertIntegration.DTOs.VoucherDto
{
    public class VoucherOrderDto
    {
        public int id { get; set; }
        public string name { get; set; }
        public string status { get; set; }
        public decimal? cost { get; set; }
        public string currency { get; set; }
        public DateTime? created_date { get; set; }
        public DateTime? expiration_date { get; set; }
        public List<VoucherCodeDto> codes { get; set; }
    }

    public class VoucherCodeDto
    {
        public int id { get; set; }
        public string value { get; set; }
        public string status { get; set; }
    }
}
