// Stands in for the vehicle that the battery analyser's clamps are on: its battery, starter motor, alternator and loads.
using System;

namespace BeldaRen.Host.Services
{
    /// <summary>
    /// A small model of a lead-acid battery and what draws on it and charges it. The battery has
    /// the cells, position and rated cold-cranking current the analyser is told; its own state
    /// (charge, resistance grown with age) is that of the battery on the clamps. Time is in
    /// seconds on the analyser's clock.
    /// </summary>
    public class VehicleElectrics
    {
        // The battery on the clamps: 78 % charged, internal resistance 18 % above that of a new one.
        const double StateOfCharge = 0.78;
        const double Ageing = 1.18;

        // Open-circuit volts per cell of an empty and of a full battery.
        const double CellEmpty = 1.98;
        const double CellFull = 2.12;

        // Volts per cell a battery holds while it delivers its rated cold-cranking current.
        const double CellAtRatedCca = 1.2;

        // A battery takes charge through about five times its discharge resistance.
        const double ChargeResistanceFactor = 5;

        // Current a parked vehicle draws (clock, alarm, control units), in amperes.
        const double ParkedCurrent = 0.03;

        // Starter: steady cranking current as a share of the rated CCA, the extra current while
        // the engine breaks away, and the compression strokes that swing the current.
        const double CrankingShareOfCca = 0.5;
        const double BreakawayExtra = 0.6;
        const double BreakawaySeconds = 0.25;
        const double CompressionSwing = 0.12;
        const double CompressionsPerSecond = 4;
        public const double CrankingSeconds = 2.0;

        // Alternator: regulated volts per cell, rated output power, its own resistance, and how
        // fast the voltage comes up after the engine starts.
        const double CellRegulated = 2.36;
        const double AlternatorPower = 1500;
        const double AlternatorResistance = 0.002;
        const double RiseSeconds = 0.4;
        const double RipplePerAmpere = 0.00045;
        const double RipplePerSecond = 3.7;

        // Electrical loads of the running engine (control units, pumps) and those a test switches
        // on (lights, blower, heated window), in watts.
        const double BaseLoadPower = 180;
        const double SwitchedLoadPower = 540;

        public const double IdleRpm = 750;

        int cells = 6;
        bool inVehicle = true;
        double ratedCca = 600;

        double? crankAt;
        double engineRpm = IdleRpm;
        bool loadsOn;

        /// <summary>
        /// Sets the battery the analyser was told of: nominal volts, in the vehicle or not, rated CCA.
        /// </summary>
        public void Configure(int nominalVolts, bool batteryInVehicle, double ratedColdCrankingCurrent)
        {
            cells = Math.Max(1, nominalVolts / 2);
            inVehicle = batteryInVehicle;
            ratedCca = ratedColdCrankingCurrent;
        }

        public int NominalVolts => cells * 2;

        public double RatedCca => ratedCca;

        public double OpenCircuitVoltage => cells * (CellEmpty + (CellFull - CellEmpty) * StateOfCharge);

        /// <summary>
        /// Internal resistance in ohms: a new battery holds 1.2 V a cell at its rated CCA when full.
        /// </summary>
        public double InternalResistance => cells * (CellFull - CellAtRatedCca) / ratedCca * Ageing;

        public bool EngineRunning(double now)
        {
            return crankAt.HasValue && now >= crankAt.Value + CrankingSeconds;
        }

        /// <summary>
        /// How long until the cranked engine runs; 0 once it runs.
        /// </summary>
        public double SecondsUntilRunning(double now)
        {
            return crankAt.HasValue ? Math.Max(0, crankAt.Value + CrankingSeconds - now) : 0;
        }

        /// <summary>
        /// The engine is switched off; it is cranked at the given time and runs at idle once it
        /// has started.
        /// </summary>
        public void CrankAt(double time)
        {
            crankAt = time;
            engineRpm = IdleRpm;
            loadsOn = false;
        }

        /// <summary>
        /// The speed of the running engine and whether the switched loads are on.
        /// </summary>
        public void SetEngine(double rpm, bool switchedLoadsOn)
        {
            engineRpm = rpm;
            loadsOn = switchedLoadsOn;
        }

        /// <summary>
        /// The battery's terminal voltage at the given time.
        /// </summary>
        public double TerminalVoltage(double now)
        {
            var resting = OpenCircuitVoltage - (inVehicle ? ParkedCurrent : 0) * InternalResistance;
            if (!crankAt.HasValue || now < crankAt.Value)
            {
                return resting;
            }

            var sinceCrank = now - crankAt.Value;
            if (sinceCrank < CrankingSeconds)
            {
                var current = CrankingShareOfCca * ratedCca
                    * (1 + BreakawayExtra * Math.Exp(-sinceCrank / BreakawaySeconds))
                    * (1 + CompressionSwing * Math.Sin(2 * Math.PI * CompressionsPerSecond * sinceCrank));
                return OpenCircuitVoltage - current * InternalResistance;
            }

            var sinceStart = sinceCrank - CrankingSeconds;
            Charging(engineRpm, loadsOn, out var charging, out var output);
            var rising = charging - (charging - resting) * Math.Exp(-sinceStart / RiseSeconds);
            return rising + Ripple(output) * Math.Sin(2 * Math.PI * RipplePerSecond * now);
        }

        /// <summary>
        /// The voltage the alternator holds at this engine speed and load, and the current it
        /// gives: the regulated voltage while the alternator can meet the loads and the battery's
        /// charge current, else what the battery settles at with all the alternator can give.
        /// </summary>
        public void Charging(double rpm, bool switchedLoadsOn, out double voltage, out double output)
        {
            var regulated = cells * CellRegulated;
            var maximum = AlternatorPower / regulated * (1 - Math.Exp(-rpm / 1000));
            var loads = (BaseLoadPower + (switchedLoadsOn ? SwitchedLoadPower : 0)) / regulated;
            var chargeResistance = ChargeResistanceFactor * InternalResistance;
            var demand = loads + (regulated - OpenCircuitVoltage) / chargeResistance;
            if (demand <= maximum)
            {
                voltage = regulated - AlternatorResistance * demand;
                output = demand;
            }
            else if (maximum >= loads)
            {
                voltage = OpenCircuitVoltage + (maximum - loads) * chargeResistance;
                output = maximum;
            }
            else
            {
                voltage = OpenCircuitVoltage - (loads - maximum) * InternalResistance;
                output = maximum;
            }
        }

        /// <summary>
        /// Peak ripple in volts that the rectified alternator output carries at this current.
        /// </summary>
        public double Ripple(double output)
        {
            return RipplePerAmpere * output;
        }

        /// <summary>
        /// The state of charge the analyser reads from a voltage, taken as open-circuit (0 to 1).
        /// </summary>
        public double ChargeFromVoltage(double voltage)
        {
            return Math.Max(0, Math.Min(1, (voltage / cells - CellEmpty) / (CellFull - CellEmpty)));
        }

        /// <summary>
        /// The cold-cranking current a battery of this voltage and resistance delivers at 1.2 V a cell.
        /// </summary>
        public double CrankingCurrentFrom(double voltage, double resistance)
        {
            return Math.Max(0, (Math.Min(voltage, cells * CellFull) - cells * CellAtRatedCca) / resistance);
        }
    }
}
