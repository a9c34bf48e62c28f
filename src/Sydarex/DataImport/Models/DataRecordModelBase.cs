/*
 * Abstract, read-only record of dated market data: a Date plus nullable integer Open, High, Low,
 * Close, volume and open-interest values that derived classes supply.
 */
using System;

namespace Sydarex.DataImport.Models
{
    public abstract class DataRecordModelBase
    {
        public abstract int? Close { get; }
        public abstract int? ContractOpenInterest { get; }
        public abstract int? ContractVolume { get; }
        public abstract DateTime Date { get; }
        public abstract int? High { get; }
        public abstract int? Low { get; }
        public abstract int? Open { get; }
        public abstract int? TotalOpenInterest { get; }
        public abstract int? TotalVolume { get; }
    }
}
