/*
 * Defines an employee record with fingerprints, card and int pin, plus DTOs built from it. The
 * EmployeeWithFingersDTO constructor wraps each fingerprint in a FingerprintDTO, copies card and
 * employeeId, and turns the pin into a string.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Biometric.ApiClient.Models
{
    public class EmployeeModel
    {
        public int id;
        public Guid employeeId;
        public List<FingerprintModel> fingers;
        public string card;
        public int pin;
    }


    public class EmployeeWithFingersDTO
    {
        public List<FingerprintDTO> fingers;
        public string card;
        public string pin;
        public Guid employeeId;

        public EmployeeWithFingersDTO(EmployeeModel model)
        {
            // The list is presized to the source count; a null model or null fingers list throws
            // here.
            this.fingers = new List<FingerprintDTO>(model.fingers.Count);
            foreach (FingerprintModel fingerprint in model.fingers)
            {
                this.fingers.Add(new FingerprintDTO(fingerprint));
            }
            // card is copied as-is, so a null card stays null.
            this.card = model.card;
            // A pin of 1234 becomes "1234"; an unset pin gives "0", not an empty string.
            this.pin = model.pin.ToString();
            this.employeeId = model.employeeId;
        }
    }

    public class FingerprintDTO
    {
        public int number;
        public string fingerprint;

        public FingerprintDTO(FingerprintModel model)
        {
            // The cast makes the DTO carry number as a plain int.
            this.number = (int)model.number;
            this.fingerprint = model.fingerprint;
        }
    }
}
