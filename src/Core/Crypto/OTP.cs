// OTP is the one-time-password counter, the same thing as OTPCounter: one class under both names.
global using OTP = Core.Crypto.OTPCounter;
